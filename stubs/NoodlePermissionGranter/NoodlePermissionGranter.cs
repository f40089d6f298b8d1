// Stand-in for the Android permission plug-in NoodlePermissionGranter. By default no permission is
// needed; a test may make one needed and choose the answer that a request gets.
using System;

public static class NoodlePermissionGranter
{
    public enum NoodleAndroidPermission { WRITE_EXTERNAL_STORAGE }

    /// <summary>Whether the permission still has to be granted (set by a test).</summary>
    public static bool permissionNeeded;
    /// <summary>The answer that the next request gets (set by a test).</summary>
    public static bool grantAnswer = true;

    public static event Action<bool> PermissionRequestCallback;

    public static bool NeedsToGrantPermission(NoodleAndroidPermission permission) => permissionNeeded;

    public static void GrantPermission(NoodleAndroidPermission permission)
    {
        if (grantAnswer) permissionNeeded = false;
        PermissionRequestCallback?.Invoke(grantAnswer);
    }

    /// <summary>Back to the defaults: not needed, granted, no handlers.</summary>
    public static void Reset()
    {
        permissionNeeded = false;
        grantAnswer = true;
        PermissionRequestCallback = null;
    }
}
