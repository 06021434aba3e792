/*
 * Shows and sets the driving style of one local player car, in live and chase races only. Each
 * frame, the animator's High, Normal and Low bools follow the car's current style, and the
 * overtake button is disabled while a safety car is on track. The button handlers send the new
 * style as a race command and also route it as an event.
 */
using QuaroLia;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ToggleGroup))]
public class UIDrivingStyleControls : MonoBehaviour {
    [SerializeField]
    int m_driverIndex;
    [SerializeField]
    ZalnoviaButton m_overtake, m_neutral;
    ZalnoviaAnimatedUI m_animator;

    bool Usable => Game.RaceMode == RaceMode.LIVE || Game.RaceMode == RaceMode.CHASE;

    private void Awake()
    {
        m_animator = GetComponent<ZalnoviaAnimatedUI>();
    }

    void Update()
    {
        if (!Usable) return;
        var isSC = Game.Race.IsSafetyCarOnTrack;
        var interactable = !isSC;
        UpdateToggles();

        // The button's interactable state and the animator's SafetyCar bool change only when the
        // safety car state flips.
        if (m_overtake.interactable != interactable)
        {
            m_overtake.interactable = interactable;
            m_animator.SetBool("SafetyCar", !interactable);
        }
    }

    void UpdateToggles()
    {
        if (!Usable) return;
        ClientCar car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);
        if (car == null)
        {
            return;
        }

        EDrivingStyle drivingStyle = car.DrivingStyle;

        m_animator.SetBool("High", drivingStyle == EDrivingStyle.DRIVING_STYLE_HIGH);
        m_animator.SetBool("Normal", drivingStyle == EDrivingStyle.DRIVING_STYLE_NORMAL);
        m_animator.SetBool("Low", drivingStyle == EDrivingStyle.DRIVING_STYLE_LOW);
    }

    public void SetDrivingStyle_Attack()
    {
        UpdateDrivingStyle(EDrivingStyle.DRIVING_STYLE_HIGH);
    }

    public void SetDrivingStyle_Neutral()
    {
        UpdateDrivingStyle(EDrivingStyle.DRIVING_STYLE_NORMAL);
    }

    public void SetDrivingStyle_Conserve()
    {
        UpdateDrivingStyle(EDrivingStyle.DRIVING_STYLE_LOW);
    }

    /// <summary>
    /// Ignored while the tutorial forbids speed changes, outside live or chase mode, or when the
    /// car is missing, retired or finished. The animator is not touched here; it follows the car's
    /// reported style on later Updates.
    /// </summary>
    private void UpdateDrivingStyle(EDrivingStyle style)
    {
        if (!Game.FTUE.CanChangeSpeed)        
            return;
        if (!Usable) return;
        ClientCar car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);
        if (car == null || car.Retired || car.FinishedRace)
        {
            return;
        }

        var race = Game.Race;
        race.CmdSetDrivingStyle(m_driverIndex, style);
        EventRouter.Global.RouteEvent(MultiplayerEventCode.ChangeDrivingStyle, new object[] { m_driverIndex, style });
    }
}
