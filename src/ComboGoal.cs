/*
 * A level goal that counts the combos GameplayManager reports, optionally only those of exactly,
 * or at least, WantedRingsAmount segments. With InRow set, any single ring shrink resets the
 * count, so the combos must come without a plain match between them.
 */
using System;
using UnityEngine;

[Serializable]
public class ComboGoal : Goal {

    public bool InRow;
    public bool PreciseCountNeeded;
    public int TargetCombosCount;
    public int WantedRingsAmount;

    private int m_currentCombosPerformed;

    public override void Init() {
        m_currentCombosPerformed = 0;
        SingletonGameObject<GameplayManager>.Instance.EventComboPerformed += OnComboPerformed;
        SingletonGameObject<GameplayManager>.Instance.EventSingleRingShrinked += OnSingleRingShrinked;
    }

    public override void DeInit() {
        SingletonGameObject<GameplayManager>.Instance.EventComboPerformed -= OnComboPerformed;
        SingletonGameObject<GameplayManager>.Instance.EventSingleRingShrinked -= OnSingleRingShrinked;
    }

    public override string GetGoalDescription() {
        // The progress fraction is appended only when InRow is false.
        return string.Format("Label_ComboGoalDescription".Localize(true), TargetCombosCount) + (WantedRingsAmount > 0 ? (PreciseCountNeeded ? string.Format("Label_ComboOfRequiredSegmentsDescription".Localize(true), WantedRingsAmount) : string.Format("Label_ComboOfRequiredOrMoreSegmentsDescription".Localize(true), WantedRingsAmount)) : string.Empty) + (InRow ? "Label_ComboInARowDescription".Localize(true) : " " + m_currentCombosPerformed + "/" + TargetCombosCount);
    }

    public override bool IsGoalReached() {
        return TargetCombosCount <= m_currentCombosPerformed;
    }

    /// <summary>
    /// Ignored once reached, so the count stops at TargetCombosCount and a later single shrink
    /// cannot reset it. Example: WantedRingsAmount 4 with PreciseCountNeeded counts a 4-segment
    /// combo but not a 5-segment one.
    /// </summary>
    private void OnComboPerformed(int comboElementsCount) {
        if (IsGoalReached()) {
            return;
        }
        if (WantedRingsAmount > 0) {
            if (PreciseCountNeeded) {
                if (comboElementsCount == WantedRingsAmount) {
                    m_currentCombosPerformed++;
                    EventGoalStateChanged.SafeInvoke();
                }
            } else if (comboElementsCount >= WantedRingsAmount) {
                m_currentCombosPerformed++;
                EventGoalStateChanged.SafeInvoke();
            }
        } else {
            m_currentCombosPerformed++;
            EventGoalStateChanged.SafeInvoke();
        }
    }

    private void OnSingleRingShrinked() {
        if (InRow && !IsGoalReached()) {
            m_currentCombosPerformed = 0;
            EventGoalStateChanged.SafeInvoke();
        }
    }
}
