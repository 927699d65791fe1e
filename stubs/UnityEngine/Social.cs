// Stand-in for Unity's UnityEngine.Social: routes to the active platform. Until a platform is
// activated (Play Games' Activate), a platform with no service is active: its user never signs
// in, scores are not kept and no leaderboard shows.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform s_active;

        /// <summary> The active platform; setting null puts back the platform with no service. </summary>
        public static ISocialPlatform Active
        {
            get
            {
                if (s_active == null)
                {
                    s_active = new NoServicePlatform();
                }
                return s_active;
            }
            set
            {
                s_active = value;
            }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Active.ReportScore(score, board, callback);
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }

        private class NoServicePlatform : ISocialPlatform, ILocalUser
        {
            public ILocalUser localUser
            {
                get { return this; }
            }

            public bool authenticated
            {
                get { return false; }
            }

            public void Authenticate(Action<bool> callback)
            {
                if (callback != null)
                {
                    callback(false);
                }
            }

            public void ReportScore(long score, string board, Action<bool> callback)
            {
                if (callback != null)
                {
                    callback(false);
                }
            }

            public void ShowLeaderboardUI()
            {
                Debug.Log("Social: no platform active, no leaderboard to show");
            }
        }
    }
}
