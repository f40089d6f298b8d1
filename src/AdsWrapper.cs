/*
 * Wraps Unity Ads: callers check readiness and show the default placement. isShowing stays true
 * from Show until the ad's result callback runs. That callback clears the flag, then forwards the
 * result to the caller's optional callback.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public static class AdsWrapper {
    private static bool _isShowing = false;

    public static bool isShowing { get { return _isShowing || Advertisement.isShowing; } }

    public static bool IsReady() {
        return Advertisement.isInitialized && Advertisement.IsReady();
    }
    public static void Show(System.Action<ShowResult> callback = null) {
        _isShowing = true;
        ShowOptions options = new ShowOptions();
        options.resultCallback = (result) => 
        {
            _isShowing = false;
            // What to do after ad is shown

            if (callback != null) {
                callback(result); 
            }
        };

        Advertisement.Show(null, options);
    }
}
