// https://developers.google.com/games/services/console/enabling
// https://play.google.com/apps/publish/
public static class GPGSIds
{
  /// <summary>
  /// As a const, this id is compiled into every referencing assembly.
  /// </summary>
  public const string leaderboard_top_scores = "LEADERBOARD_ID_PLACEHOLDER";
}
