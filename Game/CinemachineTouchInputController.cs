// Adds two finger touch zooming on top of built-in single touch move
using UnityEngine;
using Cinemachine;
using System.Collections.Generic;

public class CinemachineTouchInputController : MonoBehaviour {

    [SerializeField]
    private CinemachineVirtualCamera m_virtualCamera = null;

    /// <summary>
    /// Static, so every instance shares one region; while it is null, no single-finger drag can
    /// start.
    /// </summary>
    public static RectTransform m_touchRegion = null;

    private CinemachineOrbitalTransposer m_orbitalTransposer = null;
    
    /// <summary>
    /// Returned to Cinemachine as the Mouse X axis; zero means no rotation this frame.
    /// </summary>
    private float m_cameraMoveValue = 0f;

    public float TouchSensitivity_x = 10f;

    [SerializeField]
    private float m_zOffsetMin = 4.34f;
    [SerializeField]
    private float m_zOffsetMax = 10.34f;
    [SerializeField]
    private float ZoomScale = 0.1f;
    /// <summary>
    /// Zoom position from 0 to 1, mapped onto the z range in UpdateZoom.
    /// </summary>
    float m_normalisedZoom = 0.5f;

    /// <summary>
    /// Touches from the previous frame, matched by fingerId to measure the pinch change.
    /// </summary>
    private List<Touch> LastTouches = new List<Touch>();
    bool isDragging = false;

    void Start()
    {
        // Replaces Cinemachine's global axis source, so every virtual camera that reads input gets
        // its values from this delegate.
        CinemachineCore.GetInputAxis = HandleAxisInputDelegate;
        m_orbitalTransposer = m_virtualCamera.GetCinemachineComponent<CinemachineOrbitalTransposer>();
    }

    void OnEnable()
    {
        m_normalisedZoom = 0.5f; //reset zoom so player can start each livery review in the same way.
        UpdateZoom();
    }

    private float HandleAxisInputDelegate(string axisName)
    {
        // Only Mouse X is answered; every other axis reads 0.
        switch (axisName) {
            case "Mouse X":
                return m_cameraMoveValue;
        }
        return 0;
    }

    private void Update()
    {
        // Pause rotational input if FTUE script says so.
        if (Game.FTUE.BlockLiveryCameraMovement)
        {
            m_cameraMoveValue = 0;
            return;
        }
        if (Input.touchCount > 0)
        {
           // Process two finger zoom
            if (Input.touchCount >= 2 && LastTouches.Count >= 2)
            {
                Touch newTouch1 = Input.touches[0];
                Touch newTouch2 = Input.touches[1];

                // Find the position in the previous frame of each touch.
                int index1 = LastTouches.FindIndex(t => t.fingerId == newTouch1.fingerId);
                int index2 = LastTouches.FindIndex(t => t.fingerId == newTouch2.fingerId);
                // If either finger is new since last frame, there is no earlier distance, so zoom
                // waits a frame.
                if (index1 != -1 && index2 != -1)
                {
                    Touch oldTouch1 = LastTouches[index1];
                    Touch oldTouch2 = LastTouches[index2];

                    // Find the magnitude of the vector (the distance) between the touches in each frame.
                    var oldTouchDistance = (oldTouch2.position - oldTouch1.position).magnitude;
                    var touchDistance = (newTouch2.position - newTouch1.position).magnitude;
                    // Spreading the fingers lowers zoom toward m_zOffsetMin: with ZoomScale 0.1
                    // and a 2-pixel spread, 0.5 becomes 0.3, so z = 4.34 + 0.3 × 6 = 6.14.
                    m_normalisedZoom = Mathf.Clamp(m_normalisedZoom + ((oldTouchDistance - touchDistance) * ZoomScale), 0f, 1f);
                    UpdateZoom();
                }
                m_cameraMoveValue = 0;
            }
            else
            {
                // Process one finger touch
                var touch = Input.GetTouch(0);
                // Dragging is decided when a touch begins and lasts until it is cancelled or the
                // next touch begins, so a drag that leaves the region keeps rotating.
                switch (touch.phase)
                {
                    case (TouchPhase.Began):
                        // Only allow dragging on first touch press if within bounds for sensitive ui.
                        if (TouchWithinBounds(Input.touches[0].position))
                        {
                            isDragging = true;
                        }
                        else
                        {
                            isDragging = false;
                        }
                            break;
                    case (TouchPhase.Canceled):
                        isDragging = false;
                        break;
                }
                if (isDragging)
                {
                    // Horizontal motion is negated and scaled: a 20-pixel swipe right with
                    // sensitivity 10 gives -2.
                    m_cameraMoveValue = -Input.touches[0].deltaPosition.x / TouchSensitivity_x;
                }
                else
                {
                    m_cameraMoveValue = 0;
                }
            }
            // The snapshot is taken after processing, so the next frame compares against this one.
            LastTouches.Clear();
            foreach (Touch touch in Input.touches) LastTouches.Add(touch);
        }
        else
        {
            // No touches: stop rotation and forget the fingers, so a later pinch starts fresh.
            m_cameraMoveValue = 0;
            LastTouches.Clear();
        }
    }

    void UpdateZoom()
    {
        if (m_orbitalTransposer == null)
        {
            return;
        }
        Vector3 followOffset = m_orbitalTransposer.m_FollowOffset;
        // Only z changes; the x and y of the follow offset are kept.
        followOffset = new Vector3(followOffset.x, followOffset.y, Mathf.Lerp(m_zOffsetMin, m_zOffsetMax,m_normalisedZoom));
        m_orbitalTransposer.m_FollowOffset = followOffset;
    }

    bool TouchWithinBounds(Vector2 touchPos)
    {
        if(m_touchRegion != null)
        {
            if(m_touchRegion.rect.Contains(TouchPointToScreenPos(touchPos)))
            {
                return true;
            }
        }
        return false;
    }

    Vector2 TouchPointToScreenPos(Vector2 touchPos)
    {
        // Moves the origin to the screen centre for comparison with the region's local rect, so
        // (960,540) on 1920x1080 becomes (0,0).
        return new Vector2(touchPos.x - Screen.width / 2f, touchPos.y - Screen.height / 2f);
    }
}
