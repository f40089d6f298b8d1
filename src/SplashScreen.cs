using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades into the first scene, but only after write permission to external storage is granted.
/// </summary>
public class SplashScreen : MonoBehaviour
{
    public Image alert,
                 alert2;
    public int levelToLoad;
    public float fadeDur = 1.0f;
    public float waitDur = 3.0f;
    System.Action<bool> onPermission;

    void Awake()
    {
        alert.gameObject.SetActive(false);
        alert2.gameObject.SetActive(false);
    }

    void Start()
    {
        // Check if permission has been granted.
        // It only checks for external storage permission. Remove 'if' condition if there are other permissions that you need.
        if (!NoodlePermissionGranter.NeedsToGrantPermission(NoodlePermissionGranter.NoodleAndroidPermission.WRITE_EXTERNAL_STORAGE))
            LoadLevel(levelToLoad);
        else
            alert.gameObject.SetActive(true);
    }

    void LoadLevel( int level ) { StartCoroutine( LoadNextLevel( level ) ); }
    /// <summary>
    /// Fade in, wait waitDur seconds, fade out, then load the scene; each step starts in the
    /// callback of the one before.
    /// </summary>
    IEnumerator LoadNextLevel( int level )
    {
        Fader.instance.Fade(Color.black, fadeDur, true, () =>
        {
            Wait(waitDur, () =>
            {
                Fader.instance.Fade(Color.black, fadeDur, false, () =>
                {
                    Application.LoadLevel(level);
                });
            });
        });
        yield return null;
    }

    void Wait(float f, System.Action act) { StartCoroutine(WaitFor(f, act)); }
    IEnumerator WaitFor(float f, System.Action act)
    {
        yield return new WaitForSeconds(f);
        act();
    }

    public void OnOkay()
    {
        alert.gameObject.SetActive(false);
        alert2.gameObject.SetActive(false);
        // The last press's handler is the only one, so the level loads once; it goes with the screen.
        NoodlePermissionGranter.PermissionRequestCallback -= onPermission;
        onPermission = (bool granted) =>
        {
            if (granted)
            {
                LoadLevel(levelToLoad);
            }
            else
            {
                // When permission is refused the second alert is shown instead of loading.
                alert.gameObject.SetActive(false);
                alert2.gameObject.SetActive(true);
            }
        };
        NoodlePermissionGranter.PermissionRequestCallback += onPermission;

        // Send permission request. It only asks for external storage permission. Remove WRITE_EXTERNAL_STORAGE parameter if there are other permissions that you need, so the code will ask for your required permissions.
        NoodlePermissionGranter.GrantPermission(NoodlePermissionGranter.NoodleAndroidPermission.WRITE_EXTERNAL_STORAGE);
    }

    void OnDestroy() { NoodlePermissionGranter.PermissionRequestCallback -= onPermission; }
}
