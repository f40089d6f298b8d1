/*
 * Fades the _Alpha float of each child renderer's shared material. Awake drives alpha to 0 almost
 * at once, and PlayBlast cancels running fades, ramps alpha up to 1 and then back down to 0. Each
 * fade starts one coroutine per renderer, and each coroutine runs its own callback when it ends.
 */
using System;
using UnityEngine;

public class Blast : MonoBehaviour
{
    private Renderer[] _ren;
    private Renderer[] ren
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

    private void Awake()
    {
        // At speed 10000 one 60 fps frame adds about 166 to progress, so this fade ends on its
        // first frame.
        Fade(10000, false, () => { });
    }

    public void PlayBlast()
    {
        StopAllCoroutines();
        Fade(5, true, () =>
        {
            Fade(2, false, () =>
            {
            });
        });
    }

    private void Fade(float speed, bool fadein, System.Action act)
    {
        foreach (var r in ren)
        {
            // sharedMaterial is the material asset itself, so every other object using that
            // material fades too.
            StartCoroutine(fade(speed, fadein, r.sharedMaterial, act));
        }
    }

    private System.Collections.IEnumerator fade(float speed, bool fadein, Material mat, System.Action act)
    {
        float alpha = mat.GetFloat("_Alpha");
        var progress = 0f;
        while (progress < 1)
        {
            // A fade lasts about 1/speed seconds: speed 5 takes 0.2 s and speed 2 takes 0.5 s.
            progress += Time.deltaTime * speed;
            float up = progress;
            float down = 1 - progress;
            alpha = fadein ? up : down;
            mat.SetFloat("_Alpha", alpha);
            yield return null;
        }
        // Sets the exact end value, since progress can overshoot 1.
        alpha = fadein ? 1 : 0;
        mat.SetFloat("_Alpha", alpha);
        act();
        yield return null;
    }
}
