/*
 * Gives the scene its changing look: Init picks a random floor color from a random palette in
 * SettingsManager and a random camera position setting, and places the camera there at once.
 * GameplayManager events then drive later changes. On each visual-appearance change, the floor
 * color blends to a new random color. If no camera transition is running, the camera also moves
 * along an arc to a different position setting. A combo shakes the camera in proportion to its
 * size. The camera is moved by writing targets into the movement behaviour, not by moving its
 * transform, except for the first placement in Init.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary> Handles game scenes, including loading scene and persistent between scenes objects. </summary>
public class SceneManager : SingletonGameObject<SceneManager>
{
    #region Private And Protected Data

    /// <summary> Base color of environement. </summary>
    [SerializeField] private Material m_floorMaterial;

    /// <summary> List of possible camera position settings. </summary>
    [SerializeField] private List<CameraPositionSettings> m_cameraPositionSettings;
    
    /// <summary>
    /// Receives TargetPosition and TargetLookAtPoint. Init and the camera coroutine drive the
    /// camera only through these two values.
    /// </summary>
    [SerializeField] private LerpMovementCameraBehaviour m_cameraMovementBehaviour;
    [SerializeField] private CameraShakeBehaviour m_cameraShakeBehaviour;

    /// <summary> Camera shake intensity for each segment of a combo. </summary>
    [SerializeField] private float m_comboShakeIntensityPerSegment;

    private Coroutine m_currentFogColorTransitionCoroutine;
    /// <summary>
    /// Kept so a new floor transition can stop the running one; otherwise both would write the
    /// material color each frame.
    /// </summary>
    private Coroutine m_currentFloorColorTransitionCoroutine;

    /// <summary>
    /// Non-null while a camera transition runs. OnChangeVisualAppearence skips camera moves until
    /// TransitCameraCoroutine sets it back to null at its end.
    /// </summary>
    private Coroutine m_currentTransitCameraCoroutine;

    /// <summary>
    /// Index of the camera setting in use. It stays int.MinValue until Init picks one, and that
    /// index is left out when choosing the next setting.
    /// </summary>
    private int m_currentCameraPositionSettingsIndex = int.MinValue;

    /// <summary> Describes camera setting, which is used in changing visual setting action. </summary>
    [System.Serializable]
    private class CameraPositionSettings
    {
        /// <summary> Cameras position. </summary>
        [SerializeField] public Transform PositionTarget;

        /// <summary> The point, camera is looking at. </summary>
        [SerializeField] public Transform LookAtTarget;
    }

    #endregion Private And Protected Data


    #region Private And Protected Methods

    /// <summary> Set cameras background's color. </summary>
    private void SetBackgroundFogColor(Color color)
    {
        RenderSettings.fogColor = color;
    }

    /// <summary> Sets floor color. </summary>
    private void SetFloorColor(Color color)
    {
        m_floorMaterial.color = color;
    }

    /// <summary> Sets actual camera target's values. </summary>
    private void SetCameraTargetPositions(Vector3 targetPosition, Vector3 targetLookAtPoint)
    {
        m_cameraMovementBehaviour.TargetPosition = targetPosition;
        m_cameraMovementBehaviour.TargetLookAtPoint = targetLookAtPoint;
    }

    #endregion Private And Protected Methods


    #region MonoBehaviour Methods

    /// <summary> <see cref="MonoBehaviour"/> </summary>
    protected override void Init()
    {
		base.Init();

        GameplayManager.Instance.EventChangeVisualAppearence += OnChangeVisualAppearence;
        GameplayManager.Instance.EventComboPerformed += OnComboPerformed;

        // Random.Range with int arguments excludes the upper bound, so the indices fall in
        // 0..Count-1 for both the palette and the color.
        var randomColorPaletteIndex = Random.Range(0, SettingsManager.Instance.ColorPalettes.Count);
        var colors = SettingsManager.Instance.ColorPalettes[randomColorPaletteIndex].Colors;
        var randomColor = colors[Random.Range(0, colors.Count)];
        SetFloorColor(randomColor);

        m_currentCameraPositionSettingsIndex = Random.Range(0, m_cameraPositionSettings.Count);
        var cameraPositionSettings = m_cameraPositionSettings[m_currentCameraPositionSettingsIndex];

        // Setting camera initial position without transition.
        m_cameraMovementBehaviour.transform.position = cameraPositionSettings.PositionTarget.position;
        // The transform is set directly so the camera faces the look-at point from the first
        // frame. The targets below are then given the same points.
        m_cameraMovementBehaviour.transform.rotation = Quaternion.LookRotation(cameraPositionSettings.LookAtTarget.position - m_cameraMovementBehaviour.transform.position, Vector3.up);
        SetCameraTargetPositions(cameraPositionSettings.PositionTarget.position, cameraPositionSettings.LookAtTarget.position);
    }

	/// <summary> <see cref="MonoBehaviour"/> </summary>
    protected override void DeInit()
    {
        // TryInstance is checked before Instance, so unsubscribing is skipped when it returns
        // null.
        if (SingletonGameObject<GameplayManager>.TryInstance != null)
        {
            SingletonGameObject<GameplayManager>.Instance.EventComboPerformed -= OnComboPerformed;
            SingletonGameObject<GameplayManager>.Instance.EventChangeVisualAppearence -= OnChangeVisualAppearence;
        }

        base.DeInit();
    }

    #endregion MonoBehaviour Methods


    #region Events Handlers

    /// <summary> Handles on combo performed. </summary>
    private void OnComboPerformed(int comboElementsCount)
    {
        // Intensity grows linearly: with 0.2 per segment, a 3-segment combo shakes at 0.6.
        m_cameraShakeBehaviour.Shake(m_comboShakeIntensityPerSegment * comboElementsCount);
    }
    
    /// <summary> Does another chameleon thing. </summary>
    private void OnChangeVisualAppearence()
    {
        var randomColorPaletteIndex = Random.Range(0, SettingsManager.Instance.ColorPalettes.Count);
        var colors = SettingsManager.Instance.ColorPalettes[randomColorPaletteIndex].Colors;

        // The new blend starts from the material's current color, so stopping mid-way causes no
        // jump.
        if (m_currentFloorColorTransitionCoroutine != null)
        {
            StopCoroutine(m_currentFloorColorTransitionCoroutine);
        }

        var randomColor = colors[Random.Range(0, colors.Count)];
        m_currentFloorColorTransitionCoroutine = StartCoroutine(TransitToColorCoroutine(m_floorMaterial.color, randomColor, SetFloorColor, SettingsManager.Instance.BackgroundColorTransitionTime));

        // Camera transition starts only if the previous one has finished.
        if (m_currentTransitCameraCoroutine != null)
            return;
        
        // The current setting is left out of the candidates: with 4 settings and current index 2,
        // the candidates are 0, 1 and 3. IndexOf then maps the pick back to its index in the full
        // list.
        var cameraPositionSettings = m_cameraPositionSettings.FindAll((s) => m_cameraPositionSettings.IndexOf(s) != m_currentCameraPositionSettingsIndex);
        var randomSettingIndex = Random.Range(0, cameraPositionSettings.Count);
        m_currentCameraPositionSettingsIndex = m_cameraPositionSettings.IndexOf(cameraPositionSettings[randomSettingIndex]);
        
        var transitCameraPositionSettings = m_cameraPositionSettings[m_currentCameraPositionSettingsIndex];
        m_currentTransitCameraCoroutine = StartCoroutine(TransitCameraCoroutine(transitCameraPositionSettings.PositionTarget.position, transitCameraPositionSettings.LookAtTarget.position, SettingsManager.Instance.CameraTransitionCurve));
    }

    #endregion Events Handlers


    #region Coroutines

    /// <summary> Transits from one color to other. </summary>
    private IEnumerator TransitToColorCoroutine(Color startColor, Color targetColor, System.Action<Color> changeColorCallback, float transitionTime)
    {
        var timeElapsed = 0.0f;
        
        while (timeElapsed < transitionTime)
        {
            // The blend fraction is elapsed over total time: with a 1 s transition, 0.25 s elapsed
            // gives a color 25% of the way to the target.
            changeColorCallback(Color.Lerp(startColor, targetColor, timeElapsed / transitionTime));

            timeElapsed += Time.deltaTime;
            yield return null;
        }
        // The loop ends before the fraction reaches 1, so the exact target is set last.
        changeColorCallback(targetColor);
    }

    /// <summary> Transits the camera with moving a target to given position. </summary>
    private IEnumerator TransitCameraCoroutine(Vector3 targetPosition, Vector3 targetLookAtPoint, AnimationCurve transitionCurve)
    {
        var startingPosition = m_cameraMovementBehaviour.TargetPosition;
        var startingLookAtPoint = m_cameraMovementBehaviour.TargetLookAtPoint;

        // The camera swings around this center: its horizontal part is the midpoint of the look-at
        // points, and its height is the mean of the start and target camera heights. Example:
        // start (0,5,-10), target (10,5,0), both looking at the origin. The center is (0,5,0).
        // Halfway through, the slerp gives about (7.07,0,-7.07), so the camera stays 10 units from
        // the center instead of cutting straight across.
        var movementCenter = Vector3.Lerp(startingLookAtPoint, targetLookAtPoint, 0.5f);
        movementCenter.y = Mathf.Lerp(startingPosition.y, targetPosition.y, 0.5f);
		
		var relativeStartingPoint = startingPosition - movementCenter;
        var relativeTargetPoint = targetPosition - movementCenter;
		
        var timeElapsed = 0.0f;
        // The transition lasts until the time of the curve's last key, in seconds. The curve's
        // value is the blend fraction for both the look-at point and the position.
        var curveLength = transitionCurve[transitionCurve.length - 1].time;

        while (timeElapsed < curveLength)
        {
            var transitionValue = transitionCurve.Evaluate(timeElapsed);

            m_cameraMovementBehaviour.TargetLookAtPoint = Vector3.Lerp(startingLookAtPoint, targetLookAtPoint, transitionValue);
            var relativePoint = Vector3.Slerp(relativeStartingPoint, relativeTargetPoint, transitionValue);
            m_cameraMovementBehaviour.TargetPosition = movementCenter + relativePoint;

            timeElapsed += Time.deltaTime;
            yield return null;
        }
        // Snaps to the exact targets, since the last loop step may stop short of a curve value of
        // 1.
        m_cameraMovementBehaviour.TargetPosition = targetPosition;
        m_cameraMovementBehaviour.TargetLookAtPoint = targetLookAtPoint;

        m_currentTransitCameraCoroutine = null;
    }

    #endregion Coroutines
}
