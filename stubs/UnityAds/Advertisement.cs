// Stand-in for the Unity Ads SDK.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    /// <summary>
    /// Nothing is shown: Show answers at once through the options' callback with <see cref="result"/>
    /// (a test may set it; by default the ad ran to its end) and records the placement asked for.
    /// </summary>
    public static class Advertisement
    {
        /// <summary>The result the next ads end with (stand-in's own; set by a test).</summary>
        public static ShowResult result = ShowResult.Finished;
        /// <summary>Placements asked for by Show, in order (null for the default one).</summary>
        public static readonly List<string> shows = new List<string>();
        /// <summary>The game id and test mode given to Initialize.</summary>
        public static string gameId { get; private set; }
        public static bool testMode { get; private set; }

        static Advertisement() { Engine.OnReset += Reset; }

        public static bool isSupported =>
            Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        public static bool isInitialized { get; private set; }
        /// <summary>Never true: Show answers at once, so no ad is on screen between calls.</summary>
        public static bool isShowing => false;

        public static bool IsReady() => isInitialized;

        public static void Initialize(string gameId, bool testMode)
        {
            Advertisement.gameId = gameId;
            Advertisement.testMode = testMode;
            isInitialized = true;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            shows.Add(placementId);
            if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(result);
        }

        /// <summary>Back to the defaults: not initialised, nothing shown, ads finish.</summary>
        public static void Reset()
        {
            result = ShowResult.Finished;
            shows.Clear();
            gameId = null;
            testMode = false;
            isInitialized = false;
        }
    }
}
