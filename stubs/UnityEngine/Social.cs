// Stand-in for the Unity engine: Social and the default local platform (the SocialPlatforms
// interfaces are in Misc.cs). Social forwards to the active platform; by default that is a plain
// local platform that signs in, answers success and records what was asked. Google Play Games'
// stand-in makes itself the active platform.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform active;

        static Social() { Engine.OnReset += () => active = null; }

        public static ISocialPlatform Active
        {
            get => active ?? (active = new Local());
            set => active = value;
        }
        public static ILocalUser localUser => Active.localUser;
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>The default platform: sign-in succeeds, progress reports succeed and are recorded.</summary>
    public class Local : ISocialPlatform
    {
        readonly LocalUser user = new LocalUser();
        /// <summary>Every ReportProgress call, in order.</summary>
        public readonly List<(string id, double progress)> reported = new List<(string, double)>();
        /// <summary>How many times the achievements UI was asked for.</summary>
        public int achievementsUIShown;

        public ILocalUser localUser => user;
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            reported.Add((achievementID, progress));
            callback?.Invoke(true);
        }
        public void ShowAchievementsUI() => achievementsUIShown++;

        sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }
            public string id => "local";
            public string userName => "Local User";
            public void Authenticate(Action<bool> callback) { authenticated = true; callback?.Invoke(true); }
        }
    }
}
