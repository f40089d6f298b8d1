using System.Collections.Generic;
using System;

namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>
    /// Client for access to the events API.
    /// </summary>
    public interface IEventsClient
    {
        /// <summary>
        /// Fetches all the events defined for this game.
        /// </summary>
        /// <param name="source">Whether to go to the network or use the cache.</param>
        /// <param name="callback">Callback invoked when the event list has been loaded from the server.</param>
        void FetchAllEvents(DataSource source, Action<ResponseStatus, List<IEvent>> callback);

        /// <summary>
        /// Fetches the specified event.
        /// </summary>
        /// <param name="source">Whether to go to the network or fetch from cache.</param>
        /// <param name="eventId">Event identifier.</param>
        /// <param name="callback">Callback invoked when the specified event has been fetched.</param>
        void FetchEvent(DataSource source, string eventId, Action<ResponseStatus, IEvent> callback);

        /// <summary>
        /// Increments the identified event by the specified amount.
        /// </summary>
        /// <param name="eventId">Event identifier.</param>
        /// <param name="stepsToIncrement">The amount to increment the event by.</param>
        void IncrementEvent(string eventId, uint stepsToIncrement);

    }

}
