// Stand-in for the Google Play Games plugin's platform: Activate makes it Unity's active Social
// platform, the local user signs in at once, reported scores are kept in memory by leaderboard id
// and ShowLeaderboardUI prints them.
using System;
using System.Collections.Generic;
using System.Text;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool DebugLogEnabled;

        /// <summary> Every reported score by leaderboard id, in the order reported (for tests). </summary>
        public static readonly Dictionary<string, List<long>> ReportedScores = new Dictionary<string, List<long>>();

        private static PlayGamesPlatform s_instance;

        private readonly PlayGamesLocalUser m_localUser = new PlayGamesLocalUser();
        private PlayGamesPlatform()
        {
        }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new PlayGamesPlatform();
                }
                return s_instance;
            }
        }

        /// <summary> Makes a new instance; the configuration has no options to apply here. </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            s_instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>
        /// Puts the plugin back to its first state (for tests): no instance, not the active platform,
        /// no scores, debug log off.
        /// </summary>
        public static void Reset()
        {
            if (s_instance != null && Social.Active == s_instance)
            {
                Social.Active = null;
            }
            s_instance = null;
            ReportedScores.Clear();
            DebugLogEnabled = false;
        }

        public ILocalUser localUser
        {
            get { return m_localUser; }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            List<long> scores;
            if (!ReportedScores.TryGetValue(board, out scores))
            {
                scores = new List<long>();
                ReportedScores.Add(board, scores);
            }
            scores.Add(score);
            if (DebugLogEnabled)
            {
                Debug.Log("Play Games: score " + score + " reported to " + board);
            }
            if (callback != null)
            {
                callback(true);
            }
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Play Games leaderboards:" + (ReportedScores.Count == 0 ? " none" : string.Empty));
            foreach (KeyValuePair<string, List<long>> board in ReportedScores)
            {
                StringBuilder line = new StringBuilder();
                line.Append("  ").Append(board.Key).Append(":");
                foreach (long score in board.Value)
                {
                    line.Append(" ").Append(score);
                }
                Debug.Log(line.ToString());
            }
        }
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        private bool m_authenticated;

        public bool authenticated
        {
            get { return m_authenticated; }
        }

        public void Authenticate(Action<bool> callback)
        {
            m_authenticated = true;
            if (PlayGamesPlatform.DebugLogEnabled)
            {
                Debug.Log("Play Games: signed in");
            }
            if (callback != null)
            {
                callback(true);
            }
        }
    }
}
