// Stand-in for the Google Play Games plug-in.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    /// <summary>
    /// Sign-in answers with <see cref="signInAnswer"/> (success unless a test sets it) and records
    /// the request; achievements reported by a signed-in user are recorded by id; nothing is shown.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform sInstance;

        /// <summary>The answer sign-in gets (stand-in's own; set by a test).</summary>
        public static bool signInAnswer = true;
        /// <summary>How many sign-ins were asked.</summary>
        public static int signIns { get; private set; }
        /// <summary>Ids of the achievements reported, with their progress, in order.</summary>
        public static readonly List<KeyValuePair<string, double>> reported = new List<KeyValuePair<string, double>>();
        /// <summary>How many times the achievements screen was asked for.</summary>
        public static int achievementsUIShown { get; private set; }

        static PlayGamesPlatform() { Engine.OnReset += Reset; }

        private readonly PlayGamesLocalUser user;

        private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            user = new PlayGamesLocalUser(this);
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (sInstance == null) sInstance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build());
                return sInstance;
            }
        }

        /// <summary>Only the first call makes the instance; later calls are ignored, as in the plug-in.</summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (sInstance == null) sInstance = new PlayGamesPlatform(configuration);
        }

        /// <summary>Makes this platform the one behind Social.</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => user;

        internal void Authenticate(Action<bool> callback)
        {
            signIns++;
            if (!user.signedIn) user.signedIn = signInAnswer;
            if (callback != null) callback(user.signedIn);
        }

        public void ReportProgress(string id, double progress, Action<bool> callback)
        {
            if (!user.signedIn)
            {
                if (callback != null) callback(false);
                return;
            }
            reported.Add(new KeyValuePair<string, double>(id, progress));
            if (callback != null) callback(true);
        }

        public void ShowAchievementsUI()
        {
            if (user.signedIn) achievementsUIShown++;
        }

        /// <summary>Back to the defaults: no instance, nothing recorded, sign-in succeeds.</summary>
        public static void Reset()
        {
            sInstance = null;
            signInAnswer = true;
            signIns = 0;
            reported.Clear();
            achievementsUIShown = 0;
        }
    }

    public class PlayGamesUserProfile
    {
        private readonly string displayName, playerId;

        internal PlayGamesUserProfile(string displayName, string playerId, string avatarUrl)
        {
            this.displayName = displayName;
            this.playerId = playerId;
        }

        public string userName => displayName;
        public string id => playerId;
    }

    /// <summary>The signed-in player; Social.localUser while Play Games is active.</summary>
    public class PlayGamesLocalUser : PlayGamesUserProfile, ILocalUser
    {
        private readonly PlayGamesPlatform platform;
        internal bool signedIn;

        internal PlayGamesLocalUser(PlayGamesPlatform platform) : base(string.Empty, string.Empty, string.Empty)
        {
            this.platform = platform;
        }

        public bool authenticated => signedIn;
        public void Authenticate(Action<bool> callback) => platform.Authenticate(callback);
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum ResponseStatus { Success = 1, SuccessWithStale = 2, LicenseCheckFailed = -1, InternalError = -2, NotAuthorized = -3, VersionUpdateRequired = -4, Timeout = -5 }
    public enum CommonStatusCodes { Success = 0, Error = 13 }
    public class PlayerStats { }

    public class PlayGamesClientConfiguration
    {
        private PlayGamesClientConfiguration() { }

        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }
}

namespace GooglePlayGames.BasicApi.Events { public interface IEvent { } }
namespace GooglePlayGames.BasicApi.Multiplayer { public class Invitation { } public class TurnBasedMatch { } }
namespace GooglePlayGames.BasicApi.Nearby { public struct EndpointDetails { } }
namespace GooglePlayGames.BasicApi.SavedGame { public interface ISavedGameMetadata { } }
namespace GooglePlayGames.Native.PInvoke { public class PlatformConfiguration { } }
