/*
 * A goal reached when the score from GameplayManager's EventCurrentScoreChanged reaches
 * TargetPoints. OnScoreChanged copies the running score rather than adding the delta, and Init
 * resets it to 0 until the first event arrives.
 */
using System;
using UnityEngine;

[Serializable]
public class PointsGoal : Goal {

    public int TargetPoints;

    private int m_currentScore;

    public override void Init() {
        m_currentScore = 0;
        SingletonGameObject<GameplayManager>.Instance.EventCurrentScoreChanged += OnScoreChanged;
    }

    public override void DeInit() {
        SingletonGameObject<GameplayManager>.Instance.EventCurrentScoreChanged -= OnScoreChanged;
    }

    public override string GetGoalDescription() {
        return string.Format("Label_PointsGoalDescription".Localize(true), TargetPoints) + " " + m_currentScore + "/" + TargetPoints;
    }

    public override bool IsGoalReached() {
        return m_currentScore >= TargetPoints;
    }

    public void OnScoreChanged(int score, int delta) {
        m_currentScore = score;
        EventGoalStateChanged.SafeInvoke();
    }
}
