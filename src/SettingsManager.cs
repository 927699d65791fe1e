using UnityEngine;

/// <summary> Represents color palette. </summary>
[System.Serializable] public class ColorPalette
{
    /// <summary> Color set. </summary>
    [SerializeField]
    public System.Collections.Generic.List<Color> Colors;
}

/// <summary> Represents match entity. </summary>
[System.Serializable]
public class Entity
{
    /// <summary> Material for cube. </summary>
    [SerializeField] public Material Material;

    /// <summary> Type of entity. </summary>
    [SerializeField] public int Type = int.MinValue;
}

/// <summary> Holds global game's settings. </summary>
public class SettingsManager : SingletonGameObject<SettingsManager>
{
    #region Public Methods

    /// <summary> Gets closest possible ring slice height for given height. </summary>
    public float GetClosestRingSliceHeight(float height)
    {
        // Returns the nearest pregenerated height. A tie keeps the earlier, smaller value because
        // the test is strict. An empty array returns float.MinValue.
        var minDeltaHeight = float.MaxValue;
        var resultHeight = float.MinValue;

        for (var i = 0; i < PossibleRingSlicesHeights.Length; i++)
        {
            var delta = Mathf.Abs(height - PossibleRingSlicesHeights[i]);
            if (delta < minDeltaHeight)
            {
                resultHeight = PossibleRingSlicesHeights[i];
                minDeltaHeight = delta;
            }
        }

        return resultHeight;
    }

    #endregion Public Methods


    #region Public Data

    /// <summary> Base ring falling speed. X means level, Y means speed. </summary>
    [SerializeField]
    [Tooltip("Base ring falling speed. X means level, Y means speed")]
    public AnimationCurve RingFallingSpeedByLevel;

    /// <summary> Used in endless mode as modifier to base speed. X means streak, Y means modifier. </summary>
    [SerializeField]
    [Tooltip("Used in endless mode as modifier to base speed. X means streak, Y means modifier")]
    public AnimationCurve RingFallingSpeedStreakModifier;

    /// <summary> Used in endless mode to determine random segment height. </summary>
    [SerializeField]
    [Tooltip("Used in endless mode")]
    public AnimationCurve SegmentHeightByLevel;

    /// <summary> Used in endless mode to determine random segments count on screeen, if column is falling one. </summary>
    [SerializeField]
    [Tooltip("Used in endless mode")]
    public AnimationCurve SegmentsOnScreenCountByLevel;

    /// <summary> Used in endless mode to determine column falling speed. </summary>
    [SerializeField]
    [Tooltip("Used in endless mode")]
    public AnimationCurve ColumnMovementSpeedByLevel;

    /// <summary> Used in endless mode to determine additional rings score. </summary>
    [SerializeField]
    [Tooltip("Used in endless mode")]
    public AnimationCurve AdditionalRingsByLevel;

    /// <summary> Height of the column segments, in Unity units. </summary>
    [SerializeField]
    [Tooltip("Height of the column segments, in Unity units")]
    public float ColumnSegmentHeight = 1f;

    [SerializeField]
    public System.Collections.Generic.List<RingShattersHolder> ShatteredColumnSegments;

    /// <summary> Radius of the central column, in Unity units. </summary>
    [SerializeField]
    [Tooltip("Radius of the central column, in Unity units")]
    public float ColumnSegmentRadius = 1f;

    /// <summary> Height of the rings, in Unity units. </summary>
    [SerializeField]
    [Tooltip("Height of the rings, in Unity units")]
    public float RingHeight = 1f;

    /// <summary> Inner radius of the falling ring, in Unity units. </summary>
    [SerializeField]
    [Tooltip("Inner radius of the falling ring, in Unity units")]
    public float RingInnerRadius = 1f;

    /// <summary> Outer radius of the falling ring, in Unity units. </summary>
    [SerializeField]
    [Tooltip("Outer radius of the falling ring, in Unity units")]
    public float RingOuterRadius = 1f;
    
    /// <summary> Radial points count for the central column. </summary>
    [SerializeField]
    public int ColumnRadialPointsCount = 20;

    /// <summary> Radial points count for rings. </summary>
    [SerializeField]
    public int RingRadialPointsCount = 20;

    /// <summary> Min height percentage to generate a slice. </summary>
    [SerializeField]
    [Tooltip("Min height percentage to generate a slice.")]
    public float MinRingSliceHeightFraction = 0.1f;

    /// <summary> How many segments would be on screen with fall column? </summary>
    [SerializeField]
    public int SegmentsOnScreenCount = 5;

    /// <summary> Segments count to generate ahead in endless mode. </summary>
    [SerializeField]
    public int EndlessModeSegmentsToSpawnCount = 20;

    /// <summary> Count of resolved rings in a row, which leads to wasted ring appearence. </summary>
    [SerializeField]
    public int ResolvedRingsInARowToRemoveWastedRing = 5;

    /// <summary> Ring segments of the segments column. </summary>
    [SerializeField]
    public int ColumnSegmentsInARowToMakeCombo = 3;

    [SerializeField]
    public GameObject ComboRingGlowEffect;

    [SerializeField]
    public GameObject ComboRingExplosionEffect;

    /// <summary> Ring resolve animation time. </summary>
    [SerializeField]
    public float RingResolveAnimationTime = 1.0f;

    /// <summary> Possible ring slices heights. </summary>
    [SerializeField]
    public int PossibleRingSlicesHeightsCount = 8;

    /// <summary>
    /// Null until Init runs, so GetClosestRingSliceHeight must not be called before then.
    /// </summary>
    public float[] PossibleRingSlicesHeights { get; private set; }

    /// <summary> Falling ring acceleration. </summary>
    [SerializeField]
    public float AdditionalFallingRingAcceleration = 1.0f;

    /// <summary> Time to start next ring after combo. Used to avoid situation, when ring falls faster than column restoring animation is finished. </summary>
    [SerializeField]
    [Tooltip("Time to start next ring after combo. Used to avoid situation, when ring falls faster than column restoring animation is finished.")]
    public float NextRingMovementStartDelayOnCombo = 0.5f;

    /// <summary> How long to block the input by new ring appearence? </summary>
    [SerializeField] public float InputLockingDelayAfterRingSpawn = 0.5f;

    /// <summary> Shatter explosion force. </summary>
    [SerializeField] public float ShattersExplosionForce = 1.0f;

    /// <summary> Shatter explosion radius. </summary>
    [SerializeField] public float ShattersExplosionRadius = 1.0f;

    /// <summary> Default skin id. </summary>
    [SerializeField] public int DefaultSkinId = 1;

    /// <summary> List of all possible skins. </summary>
    [SerializeField] public System.Collections.Generic.List<SkinSettings> SkinSettingsList;

    /// <summary> List of all possible color palettes. </summary>
    [SerializeField] public System.Collections.Generic.List<ColorPalette> ColorPalettes;

    /// <summary> Value of skin cost. </summary>
    [SerializeField] public int SkinCost = 100;
    
    /// <summary> How long patterns in level change visual color and viepoint. </summary>
    [SerializeField] public float VisualAppearenceChangePeriod = 10.0f;

    /// <summary> How long is transition between color to color? </summary>
    [SerializeField] public float BackgroundColorTransitionTime = 1.0f;

    /// <summary>
    /// SceneManager evaluates this curve at elapsed seconds. Its last key's time is the camera
    /// transition duration.
    /// </summary>
    [SerializeField] public AnimationCurve CameraTransitionCurve;

    /// <summary> Level settings. </summary>
    [SerializeField] public System.Collections.Generic.List<Level> Levels;

    /// <summary> Hard mode settings. </summary>
    [SerializeField] public HardModeSettings HardModeSettins;
    #endregion Public Data


    #region MonoBehaviour Methods

    /// <summary> <see cref="MonoBehaviour"/> </summary>
    protected override void Init()
    {
        base.Init();

        //Pre-generate all possible ring heights:
        PossibleRingSlicesHeights = new float [PossibleRingSlicesHeightsCount];

        // A count of 0 gives an empty array. A negative count throws when the array is allocated.
        for (var i = 0; i < PossibleRingSlicesHeights.Length; i++)
        {
            // For example, RingHeight 1 and a count of 8 give 0.125, 0.25, … 1.0. The last entry
            // always equals RingHeight.
            PossibleRingSlicesHeights[i] = (i + 1) * (RingHeight / PossibleRingSlicesHeightsCount); //in fact, first slice's height as minimum value is equal to 0, but unity does not understand it.
        }
    }

    #endregion MonoBehaviour Methods
}
