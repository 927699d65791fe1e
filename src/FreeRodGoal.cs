/*
 * A goal reached whenever GameplayManager holds no wasted rings; it is polled through
 * IsGoalReached, so Init and DeInit have nothing to subscribe.
 */
using System;
using UnityEngine;

[Serializable]
public class FreeRodGoal : Goal {

    public override void Init() {
    }

    public override void DeInit() {
    }

    public override string GetGoalDescription() {
        return "Label_FreeRodGoalDescription".Localize(true);
    }

    public override bool IsGoalReached() {
        return SingletonGameObject<GameplayManager>.Instance.CurrentWastedRings.Count <= 0;
    }
}
