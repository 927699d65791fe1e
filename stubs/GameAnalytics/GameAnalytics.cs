// Stand-in for the GameAnalytics SDK: progression events are printed and kept in
// ProgressionEvents instead of being sent.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        /// <summary> One progression event as the game sent it. Score is null when none was given. </summary>
        public class ProgressionEvent
        {
            public ProgressionEvent(GAProgressionStatus status, string progression01, int? score)
            {
                Status = status;
                Progression01 = progression01;
                Score = score;
            }

            public GAProgressionStatus Status { get; private set; }

            public string Progression01 { get; private set; }

            public int? Score { get; private set; }
        }

        /// <summary> Every progression event sent, in order (for tests). </summary>
        public static readonly List<ProgressionEvent> ProgressionEvents = new List<ProgressionEvent>();

        public static void Initialize()
        {
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
        {
            Add(new ProgressionEvent(progressionStatus, progression01, null));
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score)
        {
            Add(new ProgressionEvent(progressionStatus, progression01, score));
        }

        /// <summary> Forgets every kept event (for tests). </summary>
        public static void Reset()
        {
            ProgressionEvents.Clear();
        }

        private static void Add(ProgressionEvent progressionEvent)
        {
            ProgressionEvents.Add(progressionEvent);
            Debug.Log("GameAnalytics: progression " + progressionEvent.Status + " " + progressionEvent.Progression01
                + (progressionEvent.Score.HasValue ? " score " + progressionEvent.Score.Value : string.Empty));
        }
    }
}
