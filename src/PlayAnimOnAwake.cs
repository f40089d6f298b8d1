/*
 * Applies one animator parameter after a delay of offset seconds, both on Awake and each time the
 * component is enabled. animType picks whether conditionName is set as a bool, fired as a trigger
 * or set as a float. With instant on, the named state is also played directly on the named layer
 * before the parameter is applied.
 */
using UnityEngine;
using System.Collections;

public class PlayAnimOnAwake : MonoBehaviour
{
    public enum AnimType
    {
        Trigger,
        Bool,
        Float,
    };

    Animator _anim;
    public Animator anim
    {
        get
        {
            // Fetches the Animator on this object on first use; a value assigned through the
            // setter is kept instead.
            if (_anim == null) _anim = GetComponent<Animator>();
            return _anim;
        }
        set
        {
            _anim = value;
        }
    }

    [UnityEngine.Serialization.FormerlySerializedAs("animName")]
    public string conditionName;
    public string animationName;
    public string animationLayer = "Base Layer";

    [UnityEngine.Serialization.FormerlySerializedAs("value")]
    public bool boolValue;

    public float floatValue;
    public AnimType animType = AnimType.Bool;

    public float offset;
    public bool instant;

    void Awake()
    {
        PlayOnAwake(offset);
    }

    void OnEnable()
    {
        PlayOnAwake(offset);
    }

    /// <summary>
    /// The delay runs in a coroutine, so callers return at once and can request a different delay
    /// than offset.
    /// </summary>
    public void PlayOnAwake(float f)
    {
        StartCoroutine(play(f));
    }

    IEnumerator play(float f)
    {
        yield return new WaitForSeconds(f);
        if (instant)
        {
            // GetLayerIndex turns the layer name, by default the base layer, into the index Play
            // needs.
            anim.Play(animationName, anim.GetLayerIndex(animationLayer));
        }

        if (anim)
        {
            switch (animType)
            {
                case AnimType.Bool:
                    anim.SetBool(conditionName, boolValue);
                    break;
                case AnimType.Trigger:
                    anim.SetTrigger(conditionName);
                    break;
                case AnimType.Float:
                    anim.SetFloat(conditionName, floatValue);
                    break;
            }
        }
    }
}
