namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Listener for messages received from other devices.
    /// </summary>
    public interface IMessageListener
    {
        /// <summary>
        /// This is a callback used to notify the local endpoint that a message has
        /// been received from a remote device.
        /// </summary>
        /// <param name="remoteEndpointId">The identifier of the remote endpoint that sent the message.</param>
        /// <param name="data">The data which was sent by the remote endpoiont.</param>
        /// <param name="isReliableMessage">Whether this use <c>SendReliable</c> or not.</param>
        void OnMessageReceived(string remoteEndpointId, byte[] data,
            bool isReliableMessage);

        /// <summary>
        /// This is a callback used to notify the local endpoint that the remote endpoint
        /// has disconnected.
        /// </summary>
        /// <param name="remoteEndpointId">The identifier of the endpoint that disconnected.</param>
        void OnRemoteEndpointDisconnected(string remoteEndpointId);
    }
}
