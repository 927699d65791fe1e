// Stand-in for the Google Play services Java API bindings (Com.Google.Android.Gms.Common.Api) that
// the fragments in src/Com name. Declarations only, so they compile; nothing uses them.
namespace Com.Google.Android.Gms.Common.Api
{
    public class Status
    {
    }

    public class PendingResult<R>
    {
    }

    public class GoogleApiClient
    {
    }
}
