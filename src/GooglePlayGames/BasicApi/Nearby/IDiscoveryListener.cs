namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Listener called when other endpoints are discovered.
    /// </summary>
    public interface IDiscoveryListener
    {
        /// <summary>
        /// This callback is invoked when an endpoint is discovered.
        /// </summary>
        /// <param name="discoveredEndpoint">Discovered endpoint.</param>
        void OnEndpointFound(EndpointDetails discoveredEndpoint);

        /// <summary>
        /// This callback is invoked when an endpoint is no longer available.
        /// Due to limitations of the Nearby API, the current implementation
        /// will only ever invoke this callback when remote endpoints disconnect
        /// from the local endpoint (i.e., not at the end of discovery).
        /// </summary>
        /// <param name="lostEndpointId">Lost endpoint identifier.</param>
        void OnEndpointLost(string lostEndpointId);
    }
}
