// Stand-in for the Google Play Games plug-in.
using System;

namespace GooglePlayGames
{
    public class PlayGamesPlatform { }
    public class PlayGamesUserProfile { }
}

namespace GooglePlayGames.BasicApi
{
    public enum ResponseStatus { Success = 1, SuccessWithStale = 2, LicenseCheckFailed = -1, InternalError = -2, NotAuthorized = -3, VersionUpdateRequired = -4, Timeout = -5 }
    public enum CommonStatusCodes { Success = 0, Error = 13 }
    public class PlayerStats { }
    public class PlayGamesClientConfiguration { }
}

namespace GooglePlayGames.BasicApi.Events { public interface IEvent { } }
namespace GooglePlayGames.BasicApi.Multiplayer { public class Invitation { } public class TurnBasedMatch { } }
namespace GooglePlayGames.BasicApi.Nearby { public struct EndpointDetails { } }
namespace GooglePlayGames.BasicApi.SavedGame { public interface ISavedGameMetadata { } }
namespace GooglePlayGames.Native.PInvoke { public class PlatformConfiguration { } }
