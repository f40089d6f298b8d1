/*
 * On enable, waits delay seconds, then slides the object from where it stands to its position plus
 * direction times offset, over about 1/lerpspeed seconds. After that it enables or disables every
 * child renderer according to showSelf. Move can also be called directly with its own delay,
 * direction, distance and callback. Each call starts a separate coroutine.
 */
using System.Collections;
using UnityEngine;

public class GuardRun : MonoBehaviour
{
    private Animator _anim;
    private Renderer[] _ren;

    public Vector3 direction;
    public bool showSelf = true;
    public float delay = 5;
    public float lerpspeed = 1;
    public float offset = 5;

    public Animator anim
    {
        get
        {
            if (!_anim)
            {
                _anim = GetComponent<Animator>();
            }
            return _anim;
        }
    }

    public Renderer[] ren
    {
        get
        {
            if (_ren == null)
            {
                _ren = GetComponentsInChildren<Renderer>();
            }
            if (_ren.Length < 0)
            {
                _ren = GetComponentsInChildren<Renderer>();
            }
            return _ren;
        }
    }

    public void OnEnable()
    {
        Move(delay, direction, offset, () =>
        {
            SetRenderers(showSelf);
        });
    }

    public void Move(float delay, Vector3 direction, float distance, System.Action act)
    {
        StartCoroutine(lerpposition(delay, direction, distance, act));
    }

    private IEnumerator lerpposition(float delay, Vector3 direction, float distance, System.Action act)
    {
        yield return new WaitForSeconds(delay);
        // The start point is read after the wait, so any movement during the delay is kept.
        Vector3 origin = transform.position;
        // direction is not normalized, so the travel length is its magnitude times distance:
        // direction (0,0,2) with distance 5 moves 10 units.
        Vector3 target = transform.position + direction * distance;
        float progress = 0;
        while (progress < 1)
        {
            // lerpspeed is read every frame, so changing it mid-move changes the pace.
            progress += Time.deltaTime * lerpspeed;
            transform.position = Vector3.Lerp(origin, target, progress);
            yield return 0;
        }
        transform.position = target;
        act();
        yield return 0;
    }

    public void SetRenderers(bool b)
    {
        foreach (var r in ren)
        {
            r.enabled = b;
        }
    }
}
