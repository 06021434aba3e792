/*
 * Draws one local player's driver panel in the race HUD: rank, lap, name, portrait, rarity, tyre
 * and fuel bars, the next pit tyre, and retirement or points status. Each call to refresh, an
 * override from the base class, looks up the car for m_driverIndex and pushes its values into
 * text, images and bools on animator wrappers, so the panel keeps no race state of its own. While
 * enabled it also listens for global driver-feedback start and end events and toggles a
 * HasFeedback flag when the event names this driver.
 */
using UnityEngine;

[RequireComponent(typeof(ZalnoviaAnimatedUI))]
public class DriverWidget : UpdateDuringRace
{
    /// <summary>
    /// Fraction of a full bar (0 to 1) at or below which the tyre or fuel warning animator turns
    /// on; 0.3 means 30%.
    /// </summary>
    public const float kMeterWarningValue = 0.3f;
    
    /// <summary>
    /// Which of the local player's cars this widget shows; it is passed to GetLocalPlayerCar and
    /// compared with event payloads, and SetDriverIndex can change it at run time.
    /// </summary>
    [Header("Driver Info")] [SerializeField]
    private int m_driverIndex = 0;

    [SerializeField] private ZalnoviaText m_driverName = null;
    [SerializeField] private ZalnoviaImage m_driverIcon = null;
    [SerializeField] private ZalnoviaImage m_driverRarity = null;
    [SerializeField] private ZalnoviaImage m_driverRarityColour = null;
    [SerializeField] private ZalnoviaAnimatedUI m_highlight = null;

    [Header("Race Rank")] [SerializeField] private ZalnoviaTextPro m_lap = null;
    [SerializeField] private ZalnoviaTextPro m_ranking = null;

    [Header("Tyres")] [SerializeField] private ZalnoviaAnimatedUI m_tyresDecayAnimator = null;
    [SerializeField] private ZalnoviaAnimatedUI m_tyresWarningAnimator = null;
    [SerializeField] private ZalnoviaTextPro m_tyreRemaining = null;
    [SerializeField] private ZalnoviaImage m_tyreFillBar = null;
    [SerializeField] private UITyreIcon m_tyreIcon = null;
    [SerializeField] private ZalnoviaImage m_tyreFillBarEnd = null;
    [SerializeField] private UIIntensityImages m_tyresDecayArrows = null;
    /// <summary>
    /// Icon for the tyres queued for the next pit stop, shown only when they are not Hard.
    /// </summary>
    [SerializeField] private UITyreIcon m_pitStopNextTure = null;

    [Header("Fuel")] [SerializeField] private ZalnoviaAnimatedUI m_fuelDecayAnimator = null;
    [SerializeField] private ZalnoviaAnimatedUI m_fuelWarningAnimator = null;
    [SerializeField] private ZalnoviaTextPro m_fuelRemaining = null;
    [SerializeField] private ZalnoviaImage m_fuelFillBar = null;
    /// <summary>
    /// Filled with the remaining fuel expressed in laps (see UpdateFuelBar), while the tyre format
    /// receives a rounded percentage.
    /// </summary>
    [SerializeField] private string m_remainingFuelFormat = "{0}%";
    [SerializeField] private string m_remainingTiresFormat = "{0}%";
    /// <summary>
    /// Takes the rank number and then its ordinal suffix, for example 3 and its suffix.
    /// </summary>
    [SerializeField] private string m_rankFormat = "{0}{1}";
    [SerializeField] private UIIntensityImages m_fuelDecayArrows = null;
    [SerializeField] private ZalnoviaAnimatedUI m_fuelDeltaArrow = null;

    [Header("Pit Stop")] [SerializeField] private ZalnoviaImage m_pitStopIndicator = null;
    [SerializeField] private Color[] m_pitStopColors;
    
    [Header("Race State Indicators")]
    [SerializeField] private ZalnoviaText m_retiredText;
    [SerializeField] private ZalnoviaText m_pointsText;
    
    private ZalnoviaAnimatedUI m_animator;

    private void Awake()
    {
        m_animator = GetComponent<ZalnoviaAnimatedUI>();
    }

    void Start()
    {
        // Keeps the flags set by refresh when the object is disabled and enabled again.
        m_animator.keepAnimatorControllerStateOnDisable = true;
        m_animator.PreventSleeping = true;

        // Feedback starts hidden until a ShowDriverFeedback event names this driver.
        m_animator.SetBool("HasFeedback", false);
    }

    System.Collections.Generic.List<RouterSubscription> m_eventSubscriptions = new System.Collections.Generic.List<RouterSubscription>();

    protected override void OnEnable()
    {
        base.OnEnable();
        // Subscribing here and disposing in OnDisable means a disabled widget receives no feedback
        // events.
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnReceivedDriverFeedback, MultiplayerEventCode.ShowDriverFeedback));
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(OnHideDriverFeedback, MultiplayerEventCode.EndDriverFeedback));
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Each subscription is disposed and the list cleared, so the next OnEnable starts from an
        // empty list.
        for (int i = 0, length = m_eventSubscriptions.Count; i < length; i++)
        {
            m_eventSubscriptions[i].Dispose();
        }
        m_eventSubscriptions.Clear();
    }

    private void OnHideDriverFeedback(System.Enum enumvalue, object payload)
    {
        // The end event's payload is the bare driver index; the cast throws if it is anything
        // else.
        int driverIndex = (int)payload;
        if (driverIndex == m_driverIndex)
        {
            m_animator.SetBool("HasFeedback", false);
        }
    }

    private void OnReceivedDriverFeedback(System.Enum enumvalue, object payload)
    {
        // The show event's payload is an object array whose second element is the driver index.
        object[] p = (object[]) payload;

        int driverIndex = (int)p[1];
        // Feedback stays hidden while Game.FTUE reports IsFTUEInPracticeRace, even for a matching
        // driver.
        if (!Game.FTUE.IsFTUEInPracticeRace && driverIndex == m_driverIndex)
        {
            m_animator.SetBool("HasFeedback", true);
        }
    }

    protected override void refresh()
    {
        ClientCar car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);
        // With no car for this index nothing is updated, and the panel keeps its last values.
        if (car == null) return;

        m_highlight.SetBool("On", RaceManager.SelectedDriver == m_driverIndex);

        DriverCard driverCard = Game.CardManager.GetDriverCard(car.DriverGUID);

        m_ranking.text = string.Format(m_rankFormat, car.RaceRank, car.RaceRank.OrdinalSuffix());
        // The lap shown is at least 1, so a car still on lap 0 reads as lap 1.
        m_lap.text = Game.Localise(LocalisationKeys.HUD_DRIVER_LAP, Mathf.Max(car.CurrentLap, 1));
        m_driverName.text = car.DriverName3Letter;
        m_driverIcon.sprite = Resources.Load<Sprite>(car.DriverIcon);
        m_driverRarity.sprite = Game.Palette.CardRarityHUDImage(driverCard.Rarity, driverCard.IsStarterCard);
        m_driverRarityColour.color = Game.Palette.CardRarity(driverCard.Rarity);

        // Hard is treated as the default choice: the next-tyre icon is hidden when the queued tyre
        // is Hard.
        if (car.NextPitTyres != QuaroLia.ETyreType.Hard)
        {
            m_pitStopNextTure.gameObject.SetActive(true);
            m_pitStopNextTure.TyreType = car.NextPitTyres;
        }
        else
        {
            m_pitStopNextTure.gameObject.SetActive(false);
        }

        // A retired car's tyre and fuel widgets keep their last values, since only this branch
        // updates them.
        if (!car.Retired)
        {
            Color tyreColor = Game.Palette.TyreColor(car.CurrentTyres);
            m_tyreIcon.TyreType = car.CurrentTyres;
            m_tyreFillBar.color = tyreColor;
            m_tyreFillBarEnd.color = tyreColor;
            
            UpdateTiresBar(m_tyreFillBar, m_tyreRemaining, m_tyresWarningAnimator, car.TyreCondition);

            float fuel = car.Fuel;
            // The bar fill uses the raw fuel fraction, while the text shows the fuel in laps at
            // the current driving style.
            float fuelLaps = car.GetRemainingFuelAsLaps(car.DrivingStyle);
            UpdateFuelBar(m_fuelFillBar, m_fuelRemaining, m_fuelWarningAnimator, fuel, fuelLaps);
            // Exactly one of the three arrow flags is true for Lean, Normal or Rich; any other
            // style sets all three false.
            m_fuelDeltaArrow.SetBool("FuelDown", car.DrivingStyle == QuaroLia.EDrivingStyle.Lean);
            m_fuelDeltaArrow.SetBool("Off", car.DrivingStyle == QuaroLia.EDrivingStyle.Normal);
            m_fuelDeltaArrow.SetBool("FuelUp", car.DrivingStyle == QuaroLia.EDrivingStyle.Rich);
            UpdateDecayArrows(m_fuelDecayArrows, m_fuelDecayAnimator);
            UpdateDecayArrows(m_tyresDecayArrows, m_tyresDecayAnimator);
        }

        // Runs for retired cars too, so the status flags stay current.
        DisplayStatus(car);
    }

    /// <summary>
    /// Takes effect on the next refresh and for the event filtering.
    /// </summary>
    public void SetDriverIndex(int driverIndex)
    {
        m_driverIndex = driverIndex;
    }

    void UpdateDecayArrows(UIIntensityImages intensityObjects, ZalnoviaAnimatedUI animator)
    {
        ClientCar car = Game.Race.Cars.GetLocalPlayerCar(m_driverIndex);

        // Rich maps to 1, Normal to 2 and Lean to 3; any other style gives 0, which sets no
        // arrow-speed flag.
        int intensity =
            car.DrivingStyle == QuaroLia.EDrivingStyle.Rich ? 1 :
            car.DrivingStyle == QuaroLia.EDrivingStyle.Normal ? 2 :
            car.DrivingStyle == QuaroLia.EDrivingStyle.Lean ? 3 : 0;

        intensityObjects.SetIntensity(intensity);
        // Animator flags are skipped when the animator is inactive, but the intensity images are
        // still updated.
        if (animator.isActiveAndEnabled)
        {
            animator.SetBool("ArrowsSpeed1", intensity == 1);
            animator.SetBool("ArrowsSpeed2", intensity == 2);
            animator.SetBool("ArrowsSpeed3", intensity == 3);
        }
    }

    private void UpdateTiresBar(ZalnoviaImage bar, ZalnoviaTextPro text, ZalnoviaAnimatedUI warningAnimator, float value)
    {
        bar.fillAmount = value;
        // Example: a condition of 0.456 rounds to 46 and shows as "46%"; the warning turns on at
        // 0.3 or less.
        text.text = string.Format(m_remainingTiresFormat, Mathf.RoundToInt(value * 100));
        warningAnimator.SetBool("On", value <= kMeterWarningValue);
    }

    private void UpdateFuelBar(ZalnoviaImage bar, ZalnoviaTextPro text, ZalnoviaAnimatedUI warningAnimator, float value, float textValue)
    {
        bar.fillAmount = value;
        text.text = string.Format(m_remainingFuelFormat, textValue);
        warningAnimator.SetBool("On", value <= kMeterWarningValue);
    }

    private void DisplayStatus(ClientCar car)
    {
        m_animator.SetBool("finished", car.FinishedRace);
        m_animator.SetBool("retired", car.Retired);
        // The race counts as over in both the Over and the Debrief modes.
        m_animator.SetBool("IsRaceOver", Game.RaceMode == QuaroLia.RaceMode.Over || Game.RaceMode == QuaroLia.RaceMode.Debrief);
        m_animator.SetBool("LowFuel", car.IsFuelCriticallyLow());
        m_animator.SetBool("Breakdown", car.IsBrokenDown);
        
        // Retired text is set only for the out-of-fuel and crashed states; any other retired state
        // leaves the previous text, and a retired car's points text is not updated.
        if (car.Retired)
        {
            if (car.RetiredState == QuaroLia.ERetiredState.OutOfFuel)
            {
                m_retiredText.text = Game.Localise(LocalisationKeys.DRIVER_STATUS_OUT_OF_FUEL);
            }
            else if (car.RetiredState == QuaroLia.ERetiredState.CarCrashed)
            {
                m_retiredText.text = Game.Localise(LocalisationKeys.DRIVER_STATUS_CRASHED);
            }
        }
        else
        {
            m_pointsText.text = Game.Localise(LocalisationKeys.RACE_POINTS_EARNED, car.Score);
        }
    }
}
