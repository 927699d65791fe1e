/*
 * Two visibility states, Hidden as 1 and Revealed as 2, with no zero member.
 */
using GooglePlayGames.BasicApi;
using GooglePlayGames;

namespace GooglePlayGames.BasicApi.Events
{
    public enum EventVisibility
    {
        Hidden = 1,
        Revealed = 2,
    }
}
