/*
 * Base contract for level goals: Init and DeInit bracket a goal's use, and EventGoalStateChanged
 * signals a change in progress.
 */
using UnityEngine;

public abstract class Goal {

    public System.Action EventGoalStateChanged;

    public abstract void Init();

    public abstract void DeInit();

    public abstract string GetGoalDescription();

    public abstract bool IsGoalReached();
}
