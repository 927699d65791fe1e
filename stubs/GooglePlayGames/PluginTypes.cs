// Stand-in for types of the Google Play Games plugin that the plugin fragments in
// src/GooglePlayGames name. Declarations only, so the fragments compile; nothing uses them.
namespace GooglePlayGames
{
    internal interface TokenClient
    {
    }

    public class PlayerStats
    {
    }
}

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
    }

    public enum ResponseStatus
    {
    }
}

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEvent
    {
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }

    public class TurnBasedMatch
    {
    }
}
