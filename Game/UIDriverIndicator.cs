/*
 * Draws a floating label for one car, with driver name, race position, tyre and boost icons,
 * joined to the car by a line. Each LateUpdate either hides everything, or projects the car into
 * the UI camera's space, pushes the label clear of other shown labels and eases it there. All
 * instances share the static positions list: they join it while shown and leave it when hidden.
 * SetCarToFollow must be given a car before anything is drawn.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;
using QuaroLia;
// ReSharper disable once RedundantUsingDirective
using UnityEngine.UI;

public class UIDriverIndicator : MonoBehaviour
{
    const float kHorizontalThreshold = 0.72f;
    const float kVerticalThreshold = 0.85f;
    const float kIndicatorHeight = 5f;
    const float kIndicatorMinOffset = 2f;
    const float kCollisionPassSmoothingSpeed = 1.5f;

    [SerializeField]
    int m_collisionPreventionPasses = 3;
    [SerializeField]
    PlayerProfile m_player;
    [SerializeField]
    PlayerProfile m_rival;

    [SerializeField]
    RectTransform m_driverInfo;
    [SerializeField]
    ZalnoviaText m_driverNameLabel;
    [SerializeField]
    ZalnoviaText m_positionLabel;
    [SerializeField]
    UITyreIcon m_tyreIcon;
    [SerializeField]
    ZalnoviaImage m_boostIcon;
    [SerializeField]
    bool m_isQualifing; 

    // Out of Screen Indicator
    [Header("Out of Screen Indicator")]
    [SerializeField]
    RectTransform m_driverOutIndicator;
    [SerializeField]
    RectTransform m_driverOutArrow;
    [SerializeField]
    ZalnoviaImage m_driverProfilePhoto;
    [SerializeField]
    Vector2 m_paddingX;
    [SerializeField]
    Vector2 m_paddingY;
    ClientCar m_car;
    UILineRenderer m_lineRenderer;
    Camera m_camera;
    Camera m_worldCamera;
    // ReSharper disable once InconsistentNaming
    bool m_isTrackCamera;
    ZalnoviaAnimatedUI m_animator;
    /// <summary>
    /// Indicators currently shown. Each reads the others' TargetPosition, which comes from this
    /// frame or the last, depending on update order.
    /// </summary>
    static List<UIDriverIndicator> positions = new List<UIDriverIndicator>();
    static readonly Vector3 kInfoOffsetFromCar = new Vector3(0, 7, 0);

    public Vector3 TargetPosition { get; protected set; }

    void Awake()
    {
        m_animator = GetComponent<ZalnoviaAnimatedUI>();
        m_lineRenderer = GetComponent<UILineRenderer>();
    }

    /// <summary>
    /// A null car leaves the labels as they were, and LateUpdate then hides the indicator. The
    /// local car shows the player's picture and other player or rival cars show the rival's. A
    /// safety car shows "!" in the position label, and UpdateInfo skips that label for it.
    /// </summary>
    public void SetCarToFollow(ClientCar car)
    {
        m_car = car;
        if (m_car == null)
        {
            return;
        }

        if (m_driverProfilePhoto != null && m_car.IsPlayerOrRival)
        {
            if (!m_car.IsLocalPlayer)
            {
                m_driverProfilePhoto.sprite = m_rival.ProfilePic;
            }
            else
            {
                m_driverProfilePhoto.sprite = m_player.ProfilePic;
            }
        }

        m_driverNameLabel.text = m_car.DriverName3Letter;

        if (m_car.IsSafetyCar && m_positionLabel != null)
        {
            m_positionLabel.text = "!";
        }
    }

    public void SetCamera(Camera camera)
    {
        m_worldCamera = camera;
    }
    private void ToggleHighlight(bool isOn)
    {
        if (m_animator != null && m_animator.GetBool("Highlight") != isOn)
            m_animator.SetBool("Highlight", isOn);
    }

    /// <summary>
    /// Hides the indicator when any of these holds: no car, an inactive car, or no camera
    /// controller; cameras off outside qualifying; the safety car in battle mode; an invisible car
    /// in live or chase mode.
    /// </summary>
    void LateUpdate()
    {
        if (m_car == null || !m_car.gameObject.activeInHierarchy || RaceManager.CameraController == null || (!RaceManager.CameraController.CameraEnabled && !m_isQualifing) || (Game.RaceMode == RaceMode.BATTLE && m_car.IsSafetyCar) || (Game.RaceMode == RaceMode.LIVE && !m_car.IsVisible) || (Game.RaceMode == RaceMode.CHASE && !m_car.IsVisible))
        {
            m_lineRenderer.enabled = false;
            m_driverInfo.gameObject.SetActive(false);
            if (m_driverOutIndicator != null)
            {
                m_driverOutIndicator.gameObject.SetActive(false);
            }
            if (positions.Contains(this))
            {
                positions.Remove(this);
            }
            ToggleHighlight(false);
            return;
        }
        UpdateInfo();

        if (m_worldCamera == null)
        {
            m_worldCamera = Camera.main;
        }

        if (!positions.Contains(this))
        {
            positions.Add(this);
        }
        m_lineRenderer.enabled = true;
        m_driverInfo.gameObject.SetActive(true);
        if (m_driverOutIndicator != null)
        {
            m_driverOutIndicator.gameObject.SetActive(false);
        }

        // A point one unit above the car is projected. A negative viewport z means it is behind
        // the camera, so the indicator hides and leaves the shared list.
        var carScreenPos = m_car.transform.position + Vector3.up * 1f;
        var viewportPoint = m_worldCamera.WorldToViewportPoint(carScreenPos);
        if (viewportPoint.z < 0.0f)
        {
            m_lineRenderer.enabled = false;
            m_driverInfo.gameObject.SetActive(false);
            positions.Remove(this);
            return;
        }
        // Re-projects the point 100 units in front of the UI camera, which puts the indicator root
        // over the car on screen. The label aims 7 units above that point.
        viewportPoint.z = 100;
        var infoPos = UICameraController.Camera.ViewportToWorldPoint(viewportPoint);
        transform.position = infoPos;
        var targetPosition = infoPos + kInfoOffsetFromCar;

        int passes = 0;
        Vector3 other;
        // Each pass checks every other shown label. If one lies within 20 units horizontally and
        // under 5 vertically, the target jumps 5 past it, but never below 2 units above the root.
        // Example with the root at y 3, target at 10 and the other label at 12: distY is 2, so the
        // target becomes max(17, 5) = 17, and the next pass finds a gap of exactly 5. Repeated
        // passes catch overlaps that a move creates with labels already checked.
        while (passes < m_collisionPreventionPasses)
        {
            passes++;
            foreach (var other_ in positions)
            {
                if (other_ == this)
                {
                    continue;
                }
                other = other_.TargetPosition;
                var distY = Mathf.Abs(other.y) - Mathf.Abs(targetPosition.y);
                var distX = Mathf.Abs(Mathf.Abs(other.x) - Mathf.Abs(targetPosition.x));
                if (distX < 20 && Mathf.Abs(distY) < 5)
                {
                    targetPosition.y = Mathf.Max(other.y + (distY < 0 ? -5 : 5), infoPos.y + 2);
                }
            }
        }

        TargetPosition = targetPosition;

        // Only y eases toward the target, by deltaTime times 1.5 each frame; x snaps at once.
        var infoTargetPos = Vector3.Lerp(m_driverInfo.position, targetPosition, Time.deltaTime * kCollisionPassSmoothingSpeed);
        infoTargetPos.x = targetPosition.x;

        // When the whole-track camera turns on or off, the label jumps straight to its target
        // instead of sliding across the screen.
        var isTrackCamera = RaceManager.CameraController.IsEntireTrackCameraActive;
        if (RaceManager.CameraController != null && m_isTrackCamera != isTrackCamera)
        {
            m_isTrackCamera = isTrackCamera;
            infoTargetPos = targetPosition;
        }

        m_driverInfo.position = infoTargetPos;

        // The line runs from the root over the car to the label, in the root's local space.
        // SetAllDirty makes the renderer rebuild with the new points.
        m_lineRenderer.Points[0] = Vector2.zero;
        m_lineRenderer.Points[1] = transform.InverseTransformPoint(infoTargetPos);
        m_lineRenderer.SetAllDirty();
    }

    /// <summary>
    /// While the car has a boost, the icon sprite is loaded from Resources by the card's Icon path
    /// on every call. Highlight is on only for a player-team car whose DriverIndex matches the
    /// selected driver.
    /// </summary>
    void UpdateInfo()
    {
        if (!m_car.IsSafetyCar)
        {
            m_positionLabel.text = m_car.RaceRank.ToString();
        }

        if (m_tyreIcon != null)
        {
            m_tyreIcon.TyreType = m_car.CurrentTyres;
            m_tyreIcon.TyreWear = m_car.TyreCondition;
        }

        if (m_boostIcon != null)
        {
            if (!string.IsNullOrEmpty(m_car.BoostGuid))
            {
                CardManager cardManager = Game.CardManager;
                BoostCard cardRecordInfo = cardManager.GetBoostCard(m_car.BoostGuid);
                m_boostIcon.sprite = Resources.Load<Sprite>(cardRecordInfo.Icon);
                m_boostIcon.enabled = true;
            }
            else
            {
                m_boostIcon.enabled = false;
            }
        }
        var selectedDriver = RaceManager.SelectedDriver;
        ToggleHighlight(m_car.Team == Team.PLAYER && m_car.DriverIndex == selectedDriver);
    }

    /// <returns> True if a directional indicator is showing, meaning this indicator should not be moving</returns>
    bool ShowDirectionalIndicator()
    {
        var pos = m_camera.WorldToViewportPoint(m_car.transform.position + Vector3.up * 1f);
        pos.z = 0;

        // Off-screen means the viewport point lies outside 0 to 1 on either axis. The arrow angle
        // points toward the screen centre, minus 90 degrees: a car at (1.5, 0.5) gives atan2(0,
        // -1) = 180, so 90. The pixel position is clamped inside the paddings.
        if (pos.x < 0 || pos.x > 1 || pos.y < 0 || pos.y > 1)
        {
            float angle = Mathf.Atan2(0.5f - pos.y, 0.5f - pos.x) * 180 / Mathf.PI - 90;

            pos.x = Mathf.Clamp(pos.x * Screen.width, m_paddingX.x, Screen.width - m_paddingX.y);
            pos.y = Mathf.Clamp(pos.y * Screen.height, m_paddingY.y, Screen.height - m_paddingY.x);

            m_lineRenderer.enabled = false;
            m_driverInfo.gameObject.SetActive(false);
            m_driverOutIndicator.gameObject.SetActive(true);
            m_driverOutIndicator.position = pos;
            m_driverOutArrow.localEulerAngles = new Vector3(0, 0, angle);

            return true;
        }

        return false;
    }
}
