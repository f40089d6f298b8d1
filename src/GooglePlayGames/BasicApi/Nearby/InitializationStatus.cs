namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Coarse-grained reporting of the success/failure of the Initialize call,
    /// primarily for the purpose of indicating whether or not the device and
    /// Nearby API version are supported by this implementation.
    /// </summary>
    public enum InitializationStatus
    {
        /// <summary>
        /// Only Success means usable; the other two values both signal failure, for version or
        /// internal reasons.
        /// </summary>
        Success,
        VersionUpdateRequired,
        InternalError
    }
}
