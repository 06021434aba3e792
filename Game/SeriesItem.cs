/*
 * Fills one list item from the series at its index: entry and prize text from the wager, trophy
 * and flag counts, series colours, and up to three track slots, then locks or unlocks it. While
 * enabled it listens on the global router for the series-unlocked event. When that event's
 * parameter matches Index, it plays the unlock animation. After 1.5 seconds it enables the button,
 * marks the new series as seen, shows the track preview and may open a special-offer popup. Update
 * keeps the animator's CanStartMatchmaking flag in step with the game's matchmaking state.
 */
using UnityEngine;

public class SeriesItem : F1ScrollRectItem
{
    [SerializeField] private ZalnoviaText m_seriesTitle;
    [SerializeField] private ZalnoviaText m_seriesDifficulty;
    [SerializeField] private ZalnoviaImage m_seriesImage;
    [SerializeField] private ZalnoviaImage m_tintWithSeriesColour;
    [SerializeField] private ZalnoviaImage m_tintWithSeriesSecondaryColour;
    [SerializeField] private ZalnoviaButton m_button;
    [SerializeField] private ZalnoviaTextPro m_prizeLabel;
    [SerializeField] private ZalnoviaText m_winFlagsLabel;
    [SerializeField] private ZalnoviaText m_loseFlagsLabel;
    [SerializeField] private ZalnoviaTextPro m_entryFee;
    [SerializeField] private ZalnoviaText m_flagRequirementLabel;
    [SerializeField] private ZalnoviaText m_maxFlags;

    [Header("Locking")]
    [SerializeField] private GameObject m_unlockedInfo;
    [SerializeField] private GameObject m_lockedInfo;
    [SerializeField] private ZalnoviaAnimatedUI m_anim;

    [Space]
    [SerializeField] private GameObject m_trackPreview;

    [Header("Country 1")]
    [SerializeField] private ZalnoviaImage m_countryFlag1;
    [SerializeField] private ZalnoviaText m_countryName1;
    [SerializeField] private ZalnoviaText m_trackName1;
    [SerializeField] private ZalnoviaImage m_track1Mini;
    [SerializeField] private ZalnoviaImage m_track1;
    [SerializeField] private ZalnoviaImage m_trackShaded1;
    [SerializeField] private ZalnoviaImage m_trackShadow1;
    [SerializeField] private ZalnoviaImage m_trackTint1;

    [Header("Country 2")]
    [SerializeField] private ZalnoviaImage m_countryFlag2;
    [SerializeField] private ZalnoviaText m_countryName2;
    [SerializeField] private ZalnoviaText m_trackName2;
    [SerializeField] private ZalnoviaImage m_track2Mini;
    [SerializeField] private ZalnoviaImage m_track2;
    [SerializeField] private ZalnoviaImage m_trackShaded2;
    [SerializeField] private ZalnoviaImage m_trackShadow2;
    [SerializeField] private ZalnoviaImage m_trackTint2;

    [SerializeField]
    [Header("Country 3")]
    private ZalnoviaImage m_countryFlag3;
    [SerializeField] private ZalnoviaText m_countryName3;
    [SerializeField] private ZalnoviaText m_trackName3;
    [SerializeField] private ZalnoviaImage m_track3Mini;
    [SerializeField] private ZalnoviaImage m_track3;
    [SerializeField] private ZalnoviaImage m_trackShaded3;
    [SerializeField] private ZalnoviaImage m_trackShadow3;
    [SerializeField] private ZalnoviaImage m_trackTint3;

    /// <summary>
    /// Set in OnEnable so that OnDisable can dispose it; each enable creates a new subscription.
    /// </summary>
    RouterSubscription m_subscription;
    protected void OnEnable()
    {
        m_subscription = RouterSubscriptionEventRouterExtensions.Subscribe(
            EventRouter.Global
            , OnSeriesUnlocked
            , F1EventCode.SeriesUnlocked);
    }

    protected void OnDisable()
    {
        if(m_subscription != null)
        {
            m_subscription.Dispose();
        }
    }

    /// <summary>
    /// The parameter is unboxed straight to int, so the event has to carry the series index as a
    /// boxed int or the cast throws.
    /// </summary>
    void OnSeriesUnlocked(System.Enum enumvalue, object parameter)
    {
        if(Index == (int)parameter)
        {
            m_anim.ResetTrigger("SeriesUnlock");
            m_anim.SetTrigger("SeriesUnlock");
            m_anim.SetBool("Locked", false);

            // Invoke finds the method by its name string, so renaming animationFinished breaks
            // this call without a compile error. The follow-up steps run 1.5 seconds after the
            // trigger.
            Invoke("animationFinished", 1.5f);

        }
    }

    void animationFinished()
    {
        m_button.interactable = true;
        ZalnoviaSaveManager<Save>.Current.SetSeenNewSeries();

        if (m_trackPreview)
        {
            m_trackPreview.SetActive(true);
        }


        // A null ID means there is no offer, and no popup opens.
        string offerID = ZalnoviaSingleton<StoreManager>.Get.GetNewestOfferID();
        if(offerID != null)
        {
            ZalnoviaScreenManager.OpenPopup(
                PopupNames.NewSpecialOfferPopup,
                new UINewSpecialOfferPopup.Data(offerID)
            );
        }
    }

    private void Update()
    {
        // The parameter is written only when it differs from the game's state, not on every frame.
        if(isActiveAndEnabled && m_anim.GetBool("CanStartMatchmaking") != Game.MatchMaking.CanStartMatchmaking)
        {
            m_anim.SetBool("CanStartMatchmaking", Game.MatchMaking.CanStartMatchmaking);
        }
    }

    /// <summary>
    /// Returns false and leaves the item unfilled when the game, the series list, the save or the
    /// series for this index is missing. Index is assigned first, so it holds the new value even
    /// then.
    /// </summary>
    public override bool SetIndex(int index)
    {
        Index = index;

        if (!Game.Exists || Game.SeriesList == null)
        {
            return false;
        }

        if (!ZalnoviaSaveManager<Save>.HasInstance || ZalnoviaSaveManager<Save>.Current == null)
        {
            return false;
        }

        Series seriesData = Game.SeriesList.GetSeries(index);
        if (seriesData == null)
        {
            return false;
        }

        
        // base data
        m_entryFee.text = Game.Localise(LocalisationKeys.SERIES_ENTRY, seriesData.Wager.ToString("N0"));
        // The prize is twice the wager. For example, a wager of 500 shows an entry of 500 and a
        // prize of 1,000, with N0 adding group separators for the current culture.
        m_prizeLabel.text = Game.Localise(LocalisationKeys.SERIES_PRIZE, (seriesData.Wager * 2).ToString("N0"));
        // Win trophies get an explicit plus sign. The loss value is printed as stored, so its sign
        // comes from the data.
        m_winFlagsLabel.text = "+" + seriesData.TrophiesGainedOnWin;
        m_loseFlagsLabel.text = seriesData.TrophiesLostOnLoss.ToString("N0");
        m_seriesImage.sprite = seriesData.m_seriesImage;
        m_seriesDifficulty.text = seriesData.m_seriesDifficulty;
        m_seriesTitle.text = seriesData.m_seriesTitle;

        // Both tint images are optional and are skipped when not assigned.
        if (m_tintWithSeriesColour != null)
        {
            m_tintWithSeriesColour.color = seriesData.m_colour;
        }
        if (m_tintWithSeriesSecondaryColour != null)
        {
            m_tintWithSeriesSecondaryColour.color = seriesData.m_secondaryColour;
        }

        // locked logic
        int currentSeries = ZalnoviaSaveManager<Save>.Current.GetCurrentSeries();

        if(Game.SeriesList.NewSeriesUnlocked() > 0)
        {
            currentSeries = (Game.SeriesList.NewSeriesUnlocked() - 1);
        } 

        // isUnlocked drives both the animator's Locked flag and the button. A locked item stays
        // unclickable until animationFinished enables the button.
        bool isUnlocked = index <= currentSeries;

        m_anim.SetBool("Locked", !isUnlocked);

        Animator trackPreviewAnimator = null;
        // The preview is turned on for every item, locked or not.
        if (m_trackPreview)
        {
            trackPreviewAnimator = m_trackPreview.GetComponent<Animator>();
            m_trackPreview.SetActive(true);
        }

        // flag data
        int seriesFlags = Game.SessionState.GetSeriesFlags(index);
        int flagRequirement = seriesData.FlagRequirement;
        int totalFlags = Game.SessionState.GetTotalFlags();


        // Rich-text tags bold the earned count. For example, 4 earned of 9 renders as
        // "<b>4</b>/9".
        m_maxFlags.text = string.Format("<b>{0}</b>/{1}", seriesFlags, seriesData.MaxFlags);
        // Shows how many more flags are needed in total. A requirement of 30 with 12 flags gives
        // 18, and the value goes negative once the total passes the requirement.
        m_flagRequirementLabel.text = (flagRequirement - totalFlags).ToString("N0");
        
        // track data
        ClearAllTrackData();
        if (seriesData.m_trackDatas != null)
        {

            if(trackPreviewAnimator != null)
            {
                // The animator receives the full array length, which can exceed the three slots
                // filled below.
                trackPreviewAnimator.SetInteger("TrackPreviews", seriesData.m_trackDatas.Length);
            }

            // Track 1
            if (seriesData.m_trackDatas.Length >= 1 && seriesData.m_trackDatas[0] != null)
            {
                m_countryFlag1.sprite = seriesData.m_trackDatas[0].CountryFlag;
                m_countryName1.text = seriesData.m_trackDatas[0].CountryDisplayName;
                m_countryName1.color = seriesData.m_colour;
                m_trackName1.text = seriesData.m_trackDatas[0].GrandPrixName;

                m_track1.sprite = seriesData.m_trackDatas[0].TrackSprite;
                m_track1Mini.sprite = seriesData.m_trackDatas[0].TrackSprite;

                m_trackShaded1.sprite = seriesData.m_trackDatas[0].TrackSprite;
                m_trackShadow1.sprite = seriesData.m_trackDatas[0].TrackShadowSprite;
                m_trackTint1.sprite = seriesData.m_trackDatas[0].TrackTintSprite;
                m_trackTint1.color = seriesData.m_colour;
            }

            // Track 2
            if (seriesData.m_trackDatas.Length >= 2 && seriesData.m_trackDatas[1] != null)
            {
                m_countryFlag2.sprite = seriesData.m_trackDatas[1].CountryFlag;
                m_countryName2.text = seriesData.m_trackDatas[1].CountryDisplayName;
                m_countryName2.color = seriesData.m_colour;
                m_trackName2.text = seriesData.m_trackDatas[1].GrandPrixName;

                m_track2.sprite = seriesData.m_trackDatas[1].TrackSprite;
                m_track2Mini.sprite = seriesData.m_trackDatas[1].TrackSprite;

                m_trackShaded2.sprite = seriesData.m_trackDatas[1].TrackSprite;
                m_trackShadow2.sprite = seriesData.m_trackDatas[1].TrackShadowSprite;
                m_trackTint2.sprite = seriesData.m_trackDatas[1].TrackTintSprite;
                m_trackTint2.color = seriesData.m_colour;
            }

            // Track 3
            if (seriesData.m_trackDatas.Length >= 3 && seriesData.m_trackDatas[2] != null)
            {
                m_countryFlag3.sprite = seriesData.m_trackDatas[2].CountryFlag;
                m_countryName3.text = seriesData.m_trackDatas[2].CountryDisplayName;
                m_countryName3.color = seriesData.m_colour;
                m_trackName3.text = seriesData.m_trackDatas[2].GrandPrixName;

                m_track3.sprite = seriesData.m_trackDatas[2].TrackSprite;
                m_track3Mini.sprite = seriesData.m_trackDatas[2].TrackSprite;

                m_trackShaded3.sprite = seriesData.m_trackDatas[2].TrackSprite;
                m_trackShadow3.sprite = seriesData.m_trackDatas[2].TrackShadowSprite;
                m_trackTint3.sprite = seriesData.m_trackDatas[2].TrackTintSprite;
                m_trackTint3.color = seriesData.m_colour;
            }
        }


        m_button.interactable = isUnlocked;

        return true;
    }

    /// <summary>
    /// Only sprites and text are reset; colours stay as they were until a fill sets them again.
    /// </summary>
    private void ClearAllTrackData()
    {
        m_countryFlag1.sprite = null;
        m_countryName1.text = string.Empty;
        m_trackName1.text = string.Empty;
        m_track1.sprite = null;
        m_track1Mini.sprite = null;
        m_trackShaded1.sprite = null;
        m_trackShadow1.sprite = null;
        m_trackTint1.sprite = null;

        m_countryFlag2.sprite = null;
        m_countryName2.text = string.Empty;
        m_trackName2.text = string.Empty;
        m_track2.sprite = null;
        m_track2Mini.sprite = null;
        m_trackShaded2.sprite = null;
        m_trackShadow2.sprite = null;
        m_trackTint2.sprite = null;

        m_countryFlag3.sprite = null;
        m_countryName3.text = string.Empty;
        m_trackName3.text = string.Empty;
        m_track3.sprite = null;
        m_track3Mini.sprite = null;
        m_trackShaded3.sprite = null;
        m_trackShadow3.sprite = null;
        m_trackTint3.sprite = null;
    }
}
