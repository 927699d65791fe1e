// Stand-in for Unity's UnityEngine.SocialPlatforms: the platform and local user interfaces that
// Social routes its calls through.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }

        void ReportScore(long score, string board, Action<bool> callback);

        void ShowLeaderboardUI();
    }

    public interface ILocalUser
    {
        bool authenticated { get; }

        void Authenticate(Action<bool> callback);
    }
}
