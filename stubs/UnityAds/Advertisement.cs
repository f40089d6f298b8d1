// Stand-in for the Unity Ads SDK.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }
    public class ShowOptions { }
    public static class Advertisement { }
}
