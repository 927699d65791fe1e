/*
 * Serializable tuning data for hard mode, with the same ring, segment and entity settings as a
 * Level plus RingsInComboToCreateBonusRing, which defaults to 4.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class HardModeSettings {

    public int RingsInComboToCreateBonusRing = 4;

    public AnimationCurve RingFallingSpeedCurve;
    public int SegmentsOnScreenCount;
    public float SegmentsHeight;
    public float SegmentsRadius;
    public float RingHeight;
    public float RingInnerRadius;
    public float RingOuterRadius;
    public List<Entity> PendingEntities;
}
