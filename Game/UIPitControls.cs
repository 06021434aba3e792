/*
 * Drives one local driver's pit-stop panel. Update switches between the "no pit stop" and "pit
 * stop scheduled" children for the car at m_driverIndex, and hides both once the car is missing or
 * finished. Show, Hide and Toggle set animator triggers and track m_isVisible. Choosing a tyre,
 * including none, sends CmdSetPitState, routes a confirm event and hides the panel. During an FTUE
 * race, SelectNone never sends anything: it only hides the panel, and only if the FTUE allows
 * cancelling.
 */
using QuaroLia;
using UnityEngine;

/// <summary>
/// Awake reads this component with GetComponent, so it must exist on the same object.
/// </summary>
[RequireComponent(typeof(ZalnoviaAnimatedUI))]
public class UIPitControls : MonoBehaviour
{
    [SerializeField] private int m_driverIndex;

    [SerializeField]
    private ZalnoviaText m_durabilitySoft;

    [SerializeField]
    private ZalnoviaText m_durabilityHard;

    [SerializeField]
    private ZalnoviaText m_durabilityWet;

    [SerializeField]
    private GameObject m_softHighlight;

    [SerializeField]
    private GameObject m_hardHighlight;

    [SerializeField]
    private GameObject m_wetHighlight;

    [SerializeField]
    private GameObject m_cancelParent;

    [SerializeField]
    private GameObject m_showWhenNoPitStop;

    [SerializeField]
    private GameObject m_showWhenPitStopScheduled;

    /// <summary>
    /// Holds the last tyre choice and is passed to CmdSetPitState in Confirm; it starts as none.
    /// </summary>
    private ETyreType m_selectedTyreType = ETyreType.none;
    private ZalnoviaAnimatedUI m_animator;
    private bool m_isVisible;

    public bool IsVisible
    {
        get { return m_isVisible; }
    }

    private void Awake()
    {
        m_animator = GetComponent<ZalnoviaAnimatedUI>();
    }

    private void Update()
    {
        if (ZalnoviaSingleton<Game>.Exists && Game.Race != null)
        {
            ClientCar car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);

            if (car == null || car.FinishedRace)
            {
                m_showWhenNoPitStop.SetActive(false);
                m_showWhenPitStopScheduled.SetActive(false);
            }
            else
            {
                // The null and FinishedRace checks already passed above, so this is true only for
                // a car that has not retired and has PittingThisLap set.
                bool pitStopScheduled = car != null && !car.Retired && !car.FinishedRace && car.PittingThisLap;
                m_showWhenNoPitStop.SetActive(!pitStopScheduled);
                m_showWhenPitStopScheduled.SetActive(pitStopScheduled);
            }
        }
    }
    
    public void Dismiss()
    {
        Hide();
    }

    public void SelectNone()
    {
        // In the FTUE race, a "none" choice is never sent; the panel closes only when CanCancelPit
        // allows it.
        if (FakeServer.Race != null && FakeServer.Race.IsFtue)
        {
            if (Game.FTUE.CanCancelPit)
                Hide();

            return;
        }
        Select(ETyreType.none);
    }

    public void SelectSoft()
    {
        Select(ETyreType.soft);
    }

    public void SelectHard()
    {
        Select(ETyreType.hard);
    }

    public void SelectWet()
    {
        Select(ETyreType.wet);
    }

    private void Select(ETyreType tyreType)
    {
        // When the FTUE forbids pitting, nothing is stored, no event is routed and the panel stays
        // open.
        if (!Game.FTUE.CanPit) 
            return;
        
        m_selectedTyreType = tyreType;
        EventRouter.Global.RouteEvent(MultiplayerEventCode.SelectPitStopTyre);

        Confirm();
    }

    private void Confirm()
    {
        Game.Race.CmdSetPitState(m_driverIndex, m_selectedTyreType);        // set to change tyres when we come in
        EventRouter.Global.RouteEvent(MultiplayerEventCode.ConfirmPitStopTyre, new object[] { m_driverIndex, m_selectedTyreType });
        // Hide is skipped when the panel is not visible, so choosing a tyre while the panel is
        // hidden does not fire the Hide trigger.
        if (m_isVisible)
            Hide();
    }

    public void Hide(bool instant = false)
    {
        // The Instant trigger is set together with Hide or Show so that the animator can skip the
        // transition.
        if (instant)
            m_animator.SetTrigger("Instant");
        m_animator.SetTrigger("Hide");
        m_isVisible = false;
    }

    public void Show(bool instant = false)
    {
        ClientCar car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);
        // Show does nothing for a missing, retired or finished car, and m_isVisible keeps its old
        // value.
        if (car == null || car.Retired || car.FinishedRace)
            return;

        if (instant)
            m_animator.SetTrigger("Instant");
        m_animator.SetTrigger("Show");
        m_isVisible = true;

        UpdateTyresState(car);
        
        // The cancel option appears only when a pit stop is already set for this lap.
        m_cancelParent.SetActive(car.PittingThisLap);
        
        // Each highlight marks the tyre already chosen for the next stop; NextPitTyres of none
        // leaves all three off.
        m_softHighlight.SetActive(car.NextPitTyres == ETyreType.soft);
        m_hardHighlight.SetActive(car.NextPitTyres == ETyreType.hard);
        m_wetHighlight.SetActive(car.NextPitTyres == ETyreType.wet);
    }

    public void Toggle()
    {
        if (m_isVisible)
            Hide();
        else
            Show();
    }

    private void UpdateTyresState(ClientCar car)
    {
        float trackDistance = Game.Race.Track.Layout.TrackDistance;

        float softLow = car.GetTyreRangeMeters(ETyreType.soft, EDrivingStyle.balanced);
        float softHigh = car.GetTyreRangeMeters(ETyreType.soft, EDrivingStyle.overtaking);

        float hardLow = car.GetTyreRangeMeters(ETyreType.hard, EDrivingStyle.balanced);
        float hardHigh = car.GetTyreRangeMeters(ETyreType.hard, EDrivingStyle.overtaking);

        float wetLow = car.GetTyreRangeMeters(ETyreType.wet, EDrivingStyle.balanced);
        float wetHigh = car.GetTyreRangeMeters(ETyreType.wet, EDrivingStyle.overtaking);
        
        ShowTyreRange(m_durabilitySoft, softLow, softHigh, trackDistance);
        ShowTyreRange(m_durabilityHard, hardLow, hardHigh, trackDistance);
        ShowTyreRange(m_durabilityWet, wetLow, wetHigh, trackDistance);
    }

    private void ShowTyreRange(ZalnoviaText zalnoviaText, float low, float overtake, float trackDistance)
    {
        // The range reads overtaking laps first, then balanced laps, each rounded down. For
        // example, with trackDistance 5000, overtaking 12400 and balanced 17800, the text is
        // "2-3".
        zalnoviaText.text = string.Format("{0}-{1}", Mathf.Floor(overtake / trackDistance), Mathf.Floor(low / trackDistance));
    }
}
