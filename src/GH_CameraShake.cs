using UnityEngine;
using System.Collections;

/// <summary>
/// Jitters a transform randomly around the local position captured on enable, then puts it back
/// there.
/// </summary>
public class GH_CameraShake : MonoBehaviour
{
    public Transform cam;
    public float shakeAmount = 0.7f;
    public float decreaseFactor = 1.0f;

    float shake;
    
    Vector3 originalPosition;


    void Awake()
    {
        if (cam == null)
        {
            cam = gameObject.transform;
        }
    }

    void OnEnable()
    {
        originalPosition = cam.localPosition;
    }

    public void Shake()
    {
        StartCoroutine(iShake(1f));
    }
    
    public void Shake(float f)
    {
        StartCoroutine(iShake(f));
    }
   
    /// <summary>
    /// The counter falls by deltaTime times decreaseFactor each frame, so with factor 2 a shake of
    /// 1 lasts about half a second. Every running shake shares this one counter.
    /// </summary>
    IEnumerator iShake(float f)
    {
        shake = f;

        while (shake > 0)
        {
            cam.transform.localPosition = originalPosition + Random.insideUnitSphere * shakeAmount;
            shake -= Time.deltaTime * decreaseFactor;
            yield return null;
        }

        shake = 0;
        cam.transform.localPosition = originalPosition;
    }
}
