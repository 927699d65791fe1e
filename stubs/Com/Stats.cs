// Stand-in for the Google Play games stats bindings (Com.Google.Android.Gms.Games.Stats) that the
// fragments in src/Com name. Declarations only, so they compile; nothing uses them.
namespace Com.Google.Android.Gms.Games.Stats
{
    public class Stats_LoadPlayerStatsResultObject
    {
    }

    public class PlayerStats
    {
    }
}
