/*
 * Leaderboard start positions, TopScores as 1 and PlayerCentered as 2, with no zero member.
 */
using GooglePlayGames.BasicApi;
using GooglePlayGames;

namespace GooglePlayGames.BasicApi
{
    public enum LeaderboardStart
    {
        TopScores = 1,
        PlayerCentered = 2,
    }
}
