using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary> Processes user input. </summary>
public class InputManager : SingletonGameObject<InputManager>
{
    #region Public Methods

    /// <summary> Detects player input, if platform is standalone. For debugging purpose, only. </summary>
    public void DetectSwipeStandalone()
    {
        // GetMouseButton is false in the release frame, so GetMouseButtonUp is checked too, to
        // emit an Ended phase.
        if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
        {
            TouchPhase phase;
            // GetMouseButton is also true in the press frame, so Down must be tested before the
            // hold case.
            if (Input.GetMouseButtonDown(0))
            {
                phase = TouchPhase.Began;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                phase = TouchPhase.Ended;
            }
            else //hold mouse down
            {
                phase = TouchPhase.Moved;
            }
            // fingerId -1 makes IsPointerOverGameObject test the mouse pointer.
            var touch = new Touch {fingerId = -1, phase = phase, position = new Vector2(Input.mousePosition.x, Input.mousePosition.y)};
            ProcessTouch(touch);
        }
    }

    #endregion Public Methods


    #region Public Data

    /// <summary> Is input handling by <see cref="InputManager"/> enabled? </summary>
    public bool IsInputHandlingEnabled { get; set; }

    /// <summary> Called, when player taps the screen (its general location should be ignored) </summary>
    public Action EventTapDetected;

    #endregion Public Data


    #region Private And Protected Methods

    /// <summary> Processes touch info. </summary>
    private void ProcessTouch(Touch touch)
    {
        // The mouse is pointer -1, a finger its own id.
        if (EventSystem.current.IsPointerOverGameObject(touch.fingerId))
            return;
        // Only Began raises a tap. Ended and other phases are ignored.
        switch (touch.phase)
        {
            case TouchPhase.Began:
                EventTapDetected.SafeInvoke();
                return;
            case TouchPhase.Moved:
                return;
		}
    }

    /// <summary> Called to convert pixel screen coordinates to resolution independent values. </summary>
    private Vector3 ConvertPixelSizeToResolutionIndependentVector(Vector3 pixelSizeVector)
    {
        return Camera.main.ScreenToViewportPoint(pixelSizeVector);
    }
        
    #endregion Private and Protected Methods


    #region MonoBehaviour Methods

    /// <summary> <see cref="MonoBehaviour"/> </summary>
    protected override void Init()
    {
        base.Init();

        IsInputHandlingEnabled = true;
    }

    /// <summary> <see cref="MonoBehaviour"/> </summary>
    private void Update()
    {
        if (!IsInputHandlingEnabled)
        {
            return;
        }

        if (Input.touchCount > 0)
        {
            // Extra fingers are ignored while the first one is down.
            ProcessTouch(Input.touches[0]); //First touch counts
        }
    }

    #endregion MonoBehaviour Methods
}
