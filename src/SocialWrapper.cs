/*
 * Keeps one persistent Google Play Games component. The instance getter creates a GameObject on
 * first access. That object's Awake registers it, configures and activates the Play Games
 * platform, and keeps it alive across scene loads. Start signs in the local user. GrantAchievement
 * reports full progress for an ID, but only after authentication has succeeded.
 */
using UnityEngine;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class SocialWrapper : MonoBehaviour {
    private static SocialWrapper _instance;
    public static SocialWrapper instance {
        get { 
            // AddComponent runs Awake at once, which sets _instance before the second check.
            if (!_instance) {
                new GameObject().AddComponent<SocialWrapper>();
            }
            if (!_instance) {
                Debug.LogError("No SocialWrapper instance after creating!");
            }
            return _instance;
        }
    }

    void Awake() {
        // A second copy disables and destroys itself, so the first stays the only instance.
        if (_instance) {
            Debug.LogError("Instance of SocialWrapper already exists!");
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }
        if (!_instance) _instance = this;
        DontDestroyOnLoad(gameObject);

        // Build a configuration to use calling InitializeInstance
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();

        // make default client
        PlayGamesPlatform.InitializeInstance(config);

        // Disable debug logging
        PlayGamesPlatform.DebugLogEnabled = false;

        PlayGamesPlatform.Activate();
    }

    private void Authenticate() {
        Debug.Log("Authenticating with play games services");
        Social.localUser.Authenticate((success) => {
            Debug.Log("Authenticated is " + success);
        });
    }

    void Start() {
        Authenticate();
    }

    public void GrantAchievement(string name) {
        Debug.Log("Granting achievement " + name);

        if (Social.localUser == null || !Social.localUser.authenticated) {
            Debug.LogWarning("Not authenticated in call to GrantAchievement().");
            return;
        }
        // Progress 100 marks the achievement as fully unlocked.
        Social.Active.ReportProgress(name, 100.0f, (success) => {
            Debug.Log("Achievement returned "+success);
        });
    }
}
