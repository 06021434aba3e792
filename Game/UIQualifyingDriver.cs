/*
 * Shows one car's qualifying panel: driver details, the lap time per tyre, rank, equipped boost
 * and tyre durability ranges. Show(car) is the entry point; a null car hides the panel. Tyre
 * buttons send CmdSetStartingTyres and then redraw the tyre state. Update redraws the boost every
 * frame from the stored car. Most serialized references are null-checked, but SetInteractable
 * needs all three tyre buttons and the boost button assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using QuaroLia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIQualifyingDriver : MonoBehaviour
{
    [SerializeField] private ZalnoviaAnimatedUI m_animator;
    
    [Header("Driver")]
    [SerializeField] private ZalnoviaText m_name;
    [SerializeField] private ZalnoviaImage m_photo;
    [SerializeField] private ZalnoviaImage m_rarity;
    [SerializeField] private ZalnoviaImage m_rarityGradient;
    [SerializeField] private ZalnoviaText m_level;

    [Header("Results")]
    [SerializeField] private ZalnoviaText m_positionNumber;
    [SerializeField] private ZalnoviaText m_positionOrdinal;
    [SerializeField] private ZalnoviaText m_bestTime;
    
    [Header("Boosts")]
    [SerializeField] private GameObject m_noBoostEquipped;
    [SerializeField] private GameObject m_boostEquipped;
    [SerializeField] private ZalnoviaText m_equippedBoostName;
    [SerializeField] private ZalnoviaImage m_equippedBoostIcon;
    [SerializeField] private UIButtonSpawner m_equippedBoostButton;
    
    [Header("Tyres")]
    [SerializeField] private QualifyingTyre m_softTyres;
    [SerializeField] private QualifyingTyre m_hardTyres;
    [SerializeField] private QualifyingTyre m_wetTyres;
    
    /// <summary>
    /// Set only by Show, and read by every refresh; while it is null, RefreshBoosts and SetTyres do
    /// nothing.
    /// </summary>
    private ClientCar m_car;

    private void Start()
    {
        // A listener is added only for a tyre whose button is assigned, and each listener is fixed
        // to one tyre type.
        if (m_softTyres.Button != null)
        {
            m_softTyres.Button.onClick.AddListener(() => { SetTyres(ETyreType.soft); });
        }

        if (m_hardTyres.Button != null)
        {
            m_hardTyres.Button.onClick.AddListener(() => { SetTyres(ETyreType.hard); });
        }

        if (m_wetTyres.Button != null)
        {
            m_wetTyres.Button.onClick.AddListener(() => { SetTyres(ETyreType.wet); });
        }
    }

    private void Update()
    {
        // Redrawing every frame lets a boost equipped through the popup appear without calling
        // Show again.
        RefreshBoosts();
    }

    private void Toggle(bool isVisible)
    {
        // With an animator, the "On" bool hides the panel while the object stays active; without
        // one, the GameObject itself is turned on or off.
        if (m_animator != null)
        {
            m_animator.SetBool("On", isVisible);
        }
        else
        {
            gameObject.SetActive(isVisible);
        }
    }

    public void Show(ClientCar car)
    {
        m_car = car;

        // A null car hides the panel and leaves the previously shown text unchanged.
        if (m_car == null)
        {
            Toggle(false);
            return;
        }

        ShowDriverInfo();
        SetLapResultsTime();
        SetLapResultsRank();
        UpdateTyresState();
        RefreshBoosts();

        // StartCoroutine fails on an inactive object, so the initial tyre indicators are skipped
        // when the panel is not active yet.
        if (isActiveAndEnabled)
        {
            StartCoroutine(SetInitialTyresState());
        }

        Toggle(true);
    }

    public void SetInteractable(bool interactable)
    {
        m_softTyres.SetInteractable(interactable);
        m_hardTyres.SetInteractable(interactable);
        m_wetTyres.SetInteractable(interactable);
        m_equippedBoostButton.Button.interactable = interactable;
    }
    
    /// <summary>
    /// Marks the car's current tyre with its indicator, waits one frame and then redraws the tyre
    /// state.
    /// </summary>
    private IEnumerator SetInitialTyresState()
    {
        m_softTyres.ToggleQualifyingTyres(m_car.CurrentTyres == ETyreType.soft);
        m_hardTyres.ToggleQualifyingTyres(m_car.CurrentTyres == ETyreType.hard);
        m_wetTyres.ToggleQualifyingTyres(m_car.CurrentTyres == ETyreType.wet);

        // Unity UI Issues
        yield return null;
        
        UpdateTyresState();
    }

    private void RefreshBoosts()
    {
        if (m_car == null)
        {
            return;
        }
        
        BoostRaceData data = m_car.Boost;
        // A null Boost means no boost is equipped.
        bool boostEquipped = data != null;

        if (m_noBoostEquipped != null)
        {
            m_noBoostEquipped.SetActive(!boostEquipped);
        }

        if (m_boostEquipped != null)
        {
            m_boostEquipped.SetActive(boostEquipped);
        }

        if (boostEquipped)
        {
            CardManager cardManager = Game.CardManager;
                
            // The card is looked up by the boost's Guid, and its icon is loaded from Resources by
            // path on every call.
            BoostCard boostCard = cardManager.GetBoostCard(data.Guid);

            if (m_equippedBoostName != null)
            {
                m_equippedBoostName.text = boostCard.LocalisedName;
            }

            if (m_equippedBoostIcon != null)
            {
                m_equippedBoostIcon.sprite = Resources.Load<Sprite>(boostCard.Icon);
            }
        }
    }

    public void ShowBoostsPopup()
    {
        // The popup request carries the popup name and this car's driver index, so Show must have
        // set m_car before this runs.
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, new object[] { PopupNames.EquipBoostPopup, m_car.DriverIndex });
    }

    private void SetTyres(ETyreType tyreType)
    {
        if (m_car != null)
        {
            // The redraw reads m_car.CurrentTyres, so the highlight follows whatever tyre the car
            // reports at that moment.
            Game.Race.CmdSetStartingTyres(m_car.DriverIndex, tyreType);
            UpdateTyresState();
        }
    }

    private void UpdateTyresState()
    {
        float trackDistance = Game.Race.Track.Layout.TrackDistance;

        float softLow = m_car.GetTyreRangeMeters(ETyreType.soft, EDrivingStyle.balanced);
        float softHigh = m_car.GetTyreRangeMeters(ETyreType.soft, EDrivingStyle.overtaking);

        float hardLow = m_car.GetTyreRangeMeters(ETyreType.hard, EDrivingStyle.balanced);
        float hardHigh = m_car.GetTyreRangeMeters(ETyreType.hard, EDrivingStyle.overtaking);

        float wetLow = m_car.GetTyreRangeMeters(ETyreType.wet, EDrivingStyle.balanced);
        float wetHigh = m_car.GetTyreRangeMeters(ETyreType.wet, EDrivingStyle.overtaking);
        
        ShowTyreRange(m_softTyres.Durability, softLow, softHigh, trackDistance);
        ShowTyreRange(m_hardTyres.Durability, hardLow, hardHigh, trackDistance);
        ShowTyreRange(m_wetTyres.Durability, wetLow, wetHigh, trackDistance);

        // QualifyingTyre.SetActive drives the button animator's "On" bool; it does not change
        // whether the GameObject is active.
        m_softTyres.SetActive(m_car.CurrentTyres == ETyreType.soft);
        m_hardTyres.SetActive(m_car.CurrentTyres == ETyreType.hard);
        m_wetTyres.SetActive(m_car.CurrentTyres == ETyreType.wet);
    }

    private void ShowTyreRange(ZalnoviaText zalnoviaText, float low, float overtake, float trackDistance)
    {
        if (zalnoviaText != null)
        {
            // Overtaking laps come first and balanced laps second, each rounded down. For example,
            // 9900 m and 15100 m on a 5000 m lap give "1-3".
            zalnoviaText.text = string.Format("{0}-{1}", Mathf.Floor(overtake / trackDistance),
                Mathf.Floor(low / trackDistance));
        }
    }

    private void ShowDriverInfo()
    {
        DriverCard driverCardData = Game.CardManager.GetDriverCard(m_car.DriverGUID,1);
        
        if (m_name != null)
        {
            m_name.text = m_car.Driver.ShortFirstLongLastName;
        }

        if (m_rarity != null)
        {
            m_rarity.color = Game.Palette.CardRarity(driverCardData.Rarity);
        }

        if (m_rarityGradient != null)
        {
            m_rarityGradient.sprite = Game.Palette.CardRarityHUDImage(driverCardData.Rarity, false);
        }

        if (m_photo != null)
        {
            // A missing sprite is logged, and the photo is still set, to null.
            Sprite sprite = Resources.Load<Sprite>(m_car.DriverIcon);

            if (sprite == null)
            {
                Debug.LogErrorFormat("No sprite found with filename {0}", m_car.DriverIcon);
            }
            
            m_photo.sprite = sprite;
        }

        if (m_level != null)
        {
            m_level.text = string.Format("{0}", driverCardData.Level);
        }
    }
    
    private void SetLapResultsTime()
    {
        if (m_car == null)
            return;

        // Placeholders stay for any tyre without a run and for the best time when there are no
        // runs.
        string best = "--:--.---";
        string soft = "--:--.---";
        string hard = "--:--.---";
        string wet = "--:--.---";
        
        if (m_car.NumQualifyingRuns > 0)
        {
            best = m_car.BestQualifyingLapTime.ToLapTimeString();
        }

        // Runs are read in order, so a later run on the same tyre replaces an earlier one. The
        // overall best comes from BestQualifyingLapTime.
        for (int i = 0; i < m_car.NumQualifyingRuns; i++)
        {
            QualifyingRun run = m_car.GetQualifyingRun(i);

            switch (run.Tyres)
            {
                case ETyreType.soft:
                    soft = run.Time.ToLapTimeString();
                    break;
                case ETyreType.hard:
                    hard = run.Time.ToLapTimeString();
                    break;
                case ETyreType.wet:
                    wet = run.Time.ToLapTimeString();
                    break;
                // A run with a tyre type other than soft, hard or wet is logged and shown nowhere.
                default:
                    Debug.LogError(string.Format("Possible missing qualifying result: Car {0} run {1}. Tyre type {2} ({3})", m_car.CarIndex, i, run.Tyres, run.Time));
                    break;
            }
        }

        if (m_bestTime != null)
        {
            m_bestTime.text = best;
        }
        
        m_softTyres.SetLapTime(soft);
        m_hardTyres.SetLapTime(hard);
        m_wetTyres.SetLapTime(wet);
    }
    
    private void SetLapResultsRank()
    {
        if (m_car != null && m_car.DidQualify)
        {
            // In qualification mode the qualifying rank is shown, otherwise the race rank; a rank
            // of 3 shows "3" beside pos.OrdinalSuffix().
            int pos = (Game.RaceMode == RaceMode.Qualification) ? m_car.QualifyingRank : m_car.RaceRank;
            if (m_positionNumber != null)
            {
                m_positionNumber.text = pos.ToString();
            }

            if (m_positionOrdinal != null)
            {
                m_positionOrdinal.text = pos.OrdinalSuffix();
            }
        }
        else
        {
            if (m_positionNumber != null)
            {
                m_positionNumber.text = "--";
            }

            // Testing a Unity object as a bool works the same as the null checks used elsewhere.
            if (m_positionOrdinal)
            {
                m_positionOrdinal.text = string.Empty;
            }
        }
    }
    
    /// <summary>
    /// Serialized inline once per tyre, holding that tyre's button, durability text, lap time text
    /// and indicator.
    /// </summary>
    [Serializable]
    private struct QualifyingTyre
    {
        [SerializeField]
        private ZalnoviaButton m_button;
        public ZalnoviaButton Button
        {
            get { return m_button; }
        }

        [SerializeField]
        private ZalnoviaText m_durability;
        public ZalnoviaText Durability
        {
            get { return m_durability; }
        }

        [SerializeField]
        private ZalnoviaText m_lapTime;

        [SerializeField]
        private GameObject m_qualifyingIndicator;

        /// <summary>
        /// The indicator is shown when the argument is true; SetInitialTyresState passes whether
        /// this is the car's current tyre.
        /// </summary>
        public void ToggleQualifyingTyres(bool didQualify)
        {
            if (m_qualifyingIndicator != null)
            {
                m_qualifyingIndicator.SetActive(didQualify);
            }
        }

        public void SetActive(bool isActive)
        {
            if (m_button != null)
            {
                // The animator is looked up on each call, and a button without one is left
                // unchanged.
                var animator = m_button.GetComponent<ZalnoviaAnimatedUI>();

                if (animator != null)
                {
                    animator.SetBool("On", isActive);
                }
            }
        }

        public void SetInteractable(bool interactable)
        {
            // Unlike the other members, this has no null check, so m_button must be assigned.
            m_button.interactable = interactable;
        }

        public void SetLapTime(string lapTimeFormatted)
        {
            if (m_lapTime != null)
            {
                m_lapTime.text = lapTimeFormatted;
            }
        }
    }

    
}
