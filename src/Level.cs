/*
 * A level's settings and goals. Init gathers the goals switched on by the flags into Goals and
 * initialises each one, and DeInit undoes that. Update raises EventLevelCompleted once every goal
 * is reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[Serializable]
public class Level {

    public Action<Level> EventLevelCompleted;

    public int Id;

    public bool IsPointsGoal;
    public PointsGoal PointsGoal;

    public bool IsComboGoal;
    public List<ComboGoal> ComboGoals;

    public bool IsFreeRodGoal;
    public FreeRodGoal FreeRodGoal;

    public AnimationCurve RingFallingSpeedCurve;
    public int SegmentsOnScreenCount;
    public float SegmentsHeight;
    public float SegmentsRadius;
    public float RingHeight;
    public float RingInnerRadius;
    public float RingOuterRadius;
    public int WastedRingsAmount;
    public List<Entity> PendingEntities;
    public int Reward;

    private List<Goal> m_goals = new List<Goal>();

    public List<Goal> Goals {
        get {
            return m_goals;
        }
    }

    public void Init() {
        // Cleared first, so calling Init again does not add the goals twice.
        Goals.Clear();

        if (IsPointsGoal) {
            Goals.Add(PointsGoal);
        }

        if (IsComboGoal) {
            foreach (var goal in ComboGoals) {
                Goals.Add(goal);
            }
        }

        if (IsFreeRodGoal) {
            Goals.Add(FreeRodGoal);
        }

        foreach (var goal in Goals) {
            goal.Init();
        }
    }

    public void DeInit() {
        foreach (var goal in Goals) {
            goal.DeInit();
        }
        Goals.Clear();
    }

    public void Update() {
        // Raised on every frame while the level stays complete, and on a P key press whatever the
        // goals; with no goals, All returns true, so the level counts as complete.
        if (this.IsLevelCompleted() || Input.GetKeyDown(KeyCode.P)) {
            EventLevelCompleted.SafeInvoke(this);
        }
    }

    public bool IsLevelCompleted() {
        return Goals.All(x => x.IsGoalReached());
    }
}
