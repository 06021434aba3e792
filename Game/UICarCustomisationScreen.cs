/*
 * Drives the car livery customisation screen. Start builds the list items once from the liveries
 * database: one per colour, a pool of preset slots, and one per decal or complete livery, sorted
 * by price. Each OnWillTransitionIn resets the per-visit state, creates the TransisitionHandler
 * wrappers if needed, subscribes to the player livery's OnChange and opens the liveries tab.
 * OnLiveryUpdate refreshes the three swatches and either saves owned decals or sets up the
 * purchase button. On transition out the listener is removed, a changed hash triggers an analytics
 * report, and the livery is reset to the last owned one.
 */
#define USEHUTCHANALYTICS

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICarCustomisationScreen : ZalnoviaScreenBase
{
    //--------------------------------------------------

    [SerializeField]
    private CarLivery m_playerLivery;
    [SerializeField]
    private LiveriesDatabase m_database;

    [SerializeField]
    [Header("Decals")]
    private Transform m_decalsParent;
    [SerializeField]
    private UILiveryItem m_decalPrefab;
    [SerializeField]
    private UIButtonSpawner m_purchaseButton;

    [Header("Colours")]
    [SerializeField]
    private Transform m_coloursParent;
    [SerializeField]
    private UILiveryColourItem m_colourPrefab;
    [SerializeField]
    private ZalnoviaImage m_currentColour1;
    [SerializeField]
    private ZalnoviaImage m_currentColour2;
    [SerializeField]
    private ZalnoviaImage m_currentColour3;

    [SerializeField]
    [Header("Colour Presets")]
    private Transform m_presetsParent;
    [SerializeField]
    private UILiveryPresetItem m_presetPrefab;

    //--------------------------------------------------

    [Header("Sections - NEED ANIMATORS")]
    [SerializeField]
    private ZalnoviaAnimatedUI m_liveriesContent;
    [SerializeField]
    private ZalnoviaAnimatedUI m_Tabs;
    [SerializeField]
    private ZalnoviaAnimatedUI m_coloursContent;
    [SerializeField]
    private ZalnoviaAnimatedUI m_colourSelector;
    [SerializeField]
    private ZalnoviaAnimatedUI m_colourSelectorTitle;
    [SerializeField]
    private ZalnoviaAnimatedUI m_colourPresets;
    [SerializeField]
    private ZalnoviaAnimatedUI m_colourPresetsTitle;
    [SerializeField]
    private ZalnoviaAnimatedUI m_presetLiveryMessage;
    [SerializeField]
    private ZalnoviaAnimatedUI m_whenOwned;
    [SerializeField]
    private ZalnoviaAnimatedUI m_whenNotOwned;
    [SerializeField]
    private GameObject m_whenFTUE;
    [SerializeField]
    private GameObject m_whenNotFTUE;
    [SerializeField]
    private ZalnoviaAnimatedUI m_colourTitle;
    [SerializeField]
    private ZalnoviaAnimatedUI m_liveryTitle;
    [SerializeField]
    private ZalnoviaAnimatedUI m_colourSelectionButton;
    [SerializeField]
    private ZalnoviaAnimatedUI m_presetsPanel;
    [SerializeField]
    private GameObject m_ftueTitle;
    [SerializeField]
    private ZalnoviaAnimatedUI m_colour1;
    [SerializeField]
    private ZalnoviaAnimatedUI m_colour2;
    [SerializeField]
    private ZalnoviaAnimatedUI m_colour3;

    //--------------------------------------------------

    private UILiveryColourItem[] m_uiColourItems = new UILiveryColourItem[0];
    /// <summary>
    /// Keyed by LiverySettings.Id, so Dictionary.Add throws if a decal and a complete livery share
    /// an Id.
    /// </summary>
    private Dictionary<string, UILiveryItem> m_uiLiveryItems = new Dictionary<string, UILiveryItem>();
    /// <summary>
    /// Reusable preset slots. The pool grows when a livery has more presets than slots and never
    /// shrinks; surplus slots are hidden.
    /// </summary>
    private List<UILiveryPresetItem> m_uiPresetItems = new List<UILiveryPresetItem>();
    /// <summary>
    /// Ids of unowned liveries selected during this visit. Only its Count is used, so selecting the
    /// same locked livery twice counts once.
    /// </summary>
    private Dictionary<string, bool> m_lockedLiveriesSeen = new Dictionary<string, bool>();

    /// <summary>
    /// Last livery passed to UpdateLiveryButtons. It is null at the start of each visit, so the
    /// first selection always sets the buttons.
    /// </summary>
    private LiverySettings m_currentLiverySettings;
    private bool m_ownedButtonActive;
    /// <summary>
    /// Set on every transition in from whether the first-time flow is in its practice race.
    /// </summary>
    private bool m_isFTUE;
    /// <summary>
    /// Livery hash captured on transition in and compared on transition out to decide whether to
    /// report a customisation.
    /// </summary>
    private string m_previousHash;

    /// <summary>
    /// These handlers are created in OnWillTransitionIn, so any method that uses them needs the
    /// screen to have transitioned in at least once.
    /// </summary>
    private TransisitionHandler m_ownedButtonHandler;
    private TransisitionHandler m_notOwnedButtonHandler;
    private TransisitionHandler m_coloursHandler;
    private TransisitionHandler m_liveriesHandler;

    //--------------------------------------------------
    #region Basic bahaviour
    protected override void Start()
    {
        base.Start();

        CreateColours();
        CreatePresets();
        CreateLiveries();

    }



    //--------------------------------------------------
    private void CreateColours()
    {
        //--- Bug fix. This prevents a jump in the list which causes a glitch on the
        //--- Liveries list.
        m_colourPrefab.transform.SetParent(m_coloursParent.parent);
        // The template is moved out of the list parent and deactivated, so ClearChildren below
        // leaves it alone and it stays hidden as the source for clones.
        m_colourPrefab.gameObject.SetActive(false);

        // Only stale items remain under the parent at this point, because the template was moved
        // out first.
        ClearChildren(m_coloursParent);

        m_uiColourItems = new UILiveryColourItem[m_database.Colours.Length];

        for (int i = 0; i < m_database.Colours.Length; i++)
        {
            // Instantiate clones the inactive template, so each clone must be activated. Every
            // item gets the same OnColourSelected callback.
            UILiveryColourItem listItem = Instantiate(m_colourPrefab, m_coloursParent);
            listItem.gameObject.SetActive(true);
            listItem.Setup(m_database.Colours[i], OnColourSelected);
            m_uiColourItems[i] = listItem;
        }
    }

    private void OnColourSelected()
    {
        // Clears the selection animation state on every colour item; any item can call this when
        // it is chosen.
        foreach (UILiveryColourItem i in m_uiColourItems)
        {
            i.SetColourAnimState(false);
        }
    }

    private void CreatePresets()
    {
        //--- Bug fix. This prevents a jump in the list which causes a glitch on the
        //--- Liveries list.
        m_presetPrefab.transform.SetParent(m_presetsParent.parent);
        m_presetPrefab.gameObject.SetActive(false);

        // After clearing, a fixed pool of four hidden slots is created; SetupPresets adds more
        // only when a livery needs them.
        ClearChildren(m_presetsParent);

        //--- Optimisation: Create 4 presets slots and rebind them as we need.
        CreatePresets(4);
    }

    /// <summary>
    /// Appends amountToCreate hidden slots to the pool; zero or a negative amount adds none.
    /// </summary>
    private void CreatePresets(int amountToCreate)
    {
        for (int i = 0; i < amountToCreate; i++)
        {
            UILiveryPresetItem listItem = Instantiate(m_presetPrefab, m_presetsParent);
            listItem.gameObject.SetActive(false);
            m_uiPresetItems.Add(listItem);
        }
    }

    /// <summary>
    /// Binds presets to the first N slots, growing the pool first if needed. With 4 slots and 6
    /// presets, 2 slots are added and all 6 are shown. With 3 presets, slot index 3 is hidden.
    /// </summary>
    private void SetupPresets(List<LiveryColourPreset> liveryColourPresets)
    {
        if (liveryColourPresets.Count > m_uiPresetItems.Count)
        {
            CreatePresets(liveryColourPresets.Count - m_uiPresetItems.Count);
        }

        for (int i = 0; i < liveryColourPresets.Count; i++)
        {
            m_uiPresetItems[i].Setup(liveryColourPresets[i], OnPresetSelected);
            m_uiPresetItems[i].gameObject.SetActive(true);
        }

        // Hides slots left over from an earlier livery that had more presets.
        for (int i = liveryColourPresets.Count; i < m_uiPresetItems.Count; i++)
        {
            m_uiPresetItems[i].gameObject.SetActive(false);
        }
    }

    private void OnPresetSelected()
    {
        foreach (UILiveryPresetItem i in m_uiPresetItems)
        {
            i.SetPresetAnimState(false);
        }
    }


    //--------------------------------------------------
    private void CreateLiveries()
    {
        //--- Bug fix. This prevents a jump in the list which causes a glitch on the
        //--- Liveries list.
        m_decalPrefab.transform.SetParent(m_decalsParent.parent);
        m_decalPrefab.gameObject.SetActive(false);

        ClearChildren(m_decalsParent);

        //--- Join complete liveries and decals and sort by price.
        List<LiverySettings> liveryListItems = new List<LiverySettings>(m_database.Decals.Length + m_database.CompleteLiveries.Length);
        // Decals are added before complete liveries. List.Sort is not stable, so entries with
        // equal Price may end up in either order.
        liveryListItems.AddRange(m_database.Decals);
        liveryListItems.AddRange(m_database.CompleteLiveries);
        m_uiLiveryItems = new Dictionary<string, UILiveryItem>(liveryListItems.Count);
        // Sorts in ascending price order; prices 500, 0, 200 become 0, 200, 500.
        liveryListItems.Sort((LiverySettings a, LiverySettings b) => { return a.Price.CompareTo(b.Price); });

        //--- Complete livery box entry.
        for (int i = 0; i < liveryListItems.Count; i++)
        {
            LiverySettings settings = liveryListItems[i];
            UILiveryItem listItem = Instantiate(m_decalPrefab, m_decalsParent);
            listItem.gameObject.SetActive(true);
            // Items reach UpdateLiveryButtons both through this setup callback and, via
            // OnSelectLivery, through their OnSelect event.
            listItem.Setup(settings, UpdateLiveryButtons);
            listItem.OnSelect.AddListener(OnSelectLivery);
            m_uiLiveryItems.Add(settings.Id, listItem);
        }
    }

    /// <summary>
    /// Records unowned selections for the analytics count, clears every livery item's animation
    /// state, then updates the owned and not-owned buttons.
    /// </summary>
    private void OnSelectLivery(LiverySettings livery)
    {
        if (!livery.IsOwned)
        {
            m_lockedLiveriesSeen[livery.Id] = true;
        }

        foreach (KeyValuePair<string, UILiveryItem> i in m_uiLiveryItems)
        {
            i.Value.SetLiveryAnimState(false);
        }

        UpdateLiveryButtons(livery);
    }

    /// <summary>
    /// Acts only when the livery differs from the last one seen. The first livery after a
    /// transition in always sets the buttons. Later ones change the buttons only when ownership
    /// flips; going from an owned to a locked livery shows the not-owned panel.
    /// </summary>
    private void UpdateLiveryButtons(LiverySettings livery)
    {
        if (m_currentLiverySettings != livery)
        {
            if (m_currentLiverySettings == null)
            {
                if (livery.IsOwned)
                {
                    m_ownedButtonHandler.SetTransition(true);
                    m_notOwnedButtonHandler.SetTransition(false);
                }
                else
                {
                    m_ownedButtonHandler.SetTransition(false);
                    m_notOwnedButtonHandler.SetTransition(true);
                }
            }
            else if (m_currentLiverySettings.IsOwned != livery.IsOwned)
            {
                if (livery.IsOwned)
                {
                    m_ownedButtonHandler.SetTransition(true);
                    m_notOwnedButtonHandler.SetTransition(false);
                }
                else
                {
                    m_ownedButtonHandler.SetTransition(false);
                    m_notOwnedButtonHandler.SetTransition(true);
                }
            }

            // Stored even when ownership did not change, so the next call compares against this
            // livery.
            m_currentLiverySettings = livery;
        }
    }

    //--------------------------------------------------
    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Handlers are created once and then kept, so their remembered active state carries over
        // between visits.
        if (m_ownedButtonHandler == null)
        {
            m_ownedButtonHandler = new TransisitionHandler(m_whenOwned);
        }

        if (m_notOwnedButtonHandler == null)
        {
            m_notOwnedButtonHandler = new TransisitionHandler(m_whenNotOwned);
        }

        if (m_coloursHandler == null)
        {
            m_coloursHandler = new TransisitionHandler(m_coloursContent);
        }

        if (m_liveriesHandler == null)
        {
            m_liveriesHandler = new TransisitionHandler(m_liveriesContent);
        }

        // Per-visit state is reset so that the analytics count and the button logic start fresh.
        m_lockedLiveriesSeen.Clear();
        m_currentLiverySettings = null;

        // Captured before any change this visit, for the comparison in OnWillTransitionOut.
        m_previousHash = m_playerLivery.Hash;

        m_isFTUE = Game.FTUE.IsFTUEInPracticeRace;
        m_whenFTUE.SetActive(m_isFTUE);
        m_whenNotFTUE.SetActive(!m_isFTUE);
        m_ftueTitle.SetActive(m_isFTUE);

        // Handlers skip triggers that match their stored state, so these fire only when the state
        // differs from the end of the last visit.
        m_ownedButtonHandler.SetTransition(true);
        m_notOwnedButtonHandler.SetTransition(false);

        // Subscribed before InitUI so that any later livery change refreshes the swatches and the
        // save or purchase state; removed in OnWillTransitionOut.
        m_playerLivery.OnChange.AddListener(OnLiveryUpdate);
        InitUI();
        OnLiveryUpdate();

        ShowTabLiveries();

        // The first-time flow turns off back navigation and opens its login overlay. Otherwise the
        // default back action is used, and only the top bar overlay stays open.
        if (m_isFTUE)
        {
            BackAction = BackActionType.None;
            ZalnoviaScreenManager.OpenOverlay(OverlayNames.FTUELoginWithFacebook);
        }
        else
        {
            BackAction = BackActionType.Default;
            ZalnoviaScreenManager.OpenOverlay(OverlayNames.TopBar);
            ZalnoviaScreenManager.CloseOverlay(OverlayNames.PlayerBar);
            ZalnoviaScreenManager.CloseOverlay(OverlayNames.BottomBar);
        }
    }

    //--------------------------------------------------
    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        // Unsubscribed first, so the reset below does not run OnLiveryUpdate while the screen is
        // leaving.
        m_playerLivery.OnChange.RemoveListener(OnLiveryUpdate);

        string newHash = m_playerLivery.Hash;
        // Reports only when the hash changed during the visit, passing how many distinct locked
        // liveries were viewed.
        if (newHash != m_previousHash)
        {
            ZalnoviaSingleton<AnalyticsCollector>.Get.LiveryCustomised(m_playerLivery, m_lockedLiveriesSeen.Count);
        }

        if (m_isFTUE)
        {
            ZalnoviaScreenManager.CloseOverlay(OverlayNames.FTUELoginWithFacebook);
        }

        // Runs after the hash was read, so the report reflects the livery as previewed and not the
        // reverted one.
        m_playerLivery.ResetToLastOwned();
    }

    //--------------------------------------------------
    private void OnLiveryUpdate()
    {
        // A missing colour slot shows as black.
        m_currentColour1.color = m_playerLivery.ColourPrimary != null ? m_playerLivery.ColourPrimary.UIColour : Color.black;
        m_currentColour2.color = m_playerLivery.ColourSecondary != null ? m_playerLivery.ColourSecondary.UIColour : Color.black;
        m_currentColour3.color = m_playerLivery.ColourTertiary != null ? m_playerLivery.ColourTertiary.UIColour : Color.black;

        // Only owned decals are handed to the livery manager's SetLivery; unowned ones are
        // previewed and the purchase button gets their price.
        if (m_playerLivery.Decals.IsOwned)
        {
            ZalnoviaSingleton<LiveriesManager>.Get.SetLivery(m_playerLivery);
        }
        else
        {
            //--- Locked or track decal but not an add on.
            //--- Until we know more about track decals for livery screen lets warn
            //--- the user they are only viewing this don't save it locally.
            m_purchaseButton.SetupPurchase(m_playerLivery.Decals.Price, true);
        }
    }

    //--------------------------------------------------
    public void RandomizeColours()
    {
        // This only starts the animations; the colours change when RandomizeColoursAnimFinished
        // runs.
        m_colour1.SetTrigger("SeriesUnlock");
        m_colour2.SetTrigger("SeriesUnlock");
        m_colour3.SetTrigger("SeriesUnlock");

    }

    //--------------------------------------------------
    public void RandomizeColoursAnimFinished()
    {
        // Randomises, then refreshes the swatches and the save or purchase state directly.
        m_playerLivery.RandomiseColours();
        OnLiveryUpdate();
    }

    //--------------------------------------------------
    public void FTUEAdvance()
    {
        // Closes the screen before advancing the first-time flow.
        Close();
        Game.FTUE.Next();
    }

    //--------------------------------------------------
    public void BuySelected()
    {
        // Purchases are ignored during the first-time flow.
        if (m_isFTUE)
        {
            return;
        }

        // The Id is held in a local, so the callback refreshes the item whose purchase was
        // started.
        string guid = m_playerLivery.Decals.Id;
        ZalnoviaSingleton<LiveriesManager>.Get.PurchaseLivery(guid, () =>
        {
            // The callback refreshes the bought item and reruns OnLiveryUpdate, which now passes
            // the livery to SetLivery if the decals count as owned. It then shows the owned button
            // panel.
            m_uiLiveryItems[guid].Refresh();
            OnLiveryUpdate();
            m_ownedButtonHandler.SetTransition(true);
            m_notOwnedButtonHandler.SetTransition(false);
        }, null);
    }

    //--------------------------------------------------
    public void ShowTabLiveries()
    {
        //--- Show liveries.
        if (m_playerLivery.HasPresetLivery)
        {
            // With a preset livery, the colours tab shows a message instead of the colours panel,
            // so leaving that tab hides the message; otherwise the colours panel is hidden.
            m_presetLiveryMessage.SetTrigger(k_transitionOut);
        }
        else
        {
            m_coloursHandler.SetTransition(false);
        }

        foreach (KeyValuePair<string, UILiveryItem> i in m_uiLiveryItems)
        {
            i.Value.SetLiveryAnimState(true);
        }
        // Only one button panel is switched on here; the other keeps whatever state it had.
        if (m_playerLivery.Decals.IsOwned)
        {
            m_ownedButtonHandler.SetTransition(true);
        }
        else
        {
            m_notOwnedButtonHandler.SetTransition(true);
        }
        m_liveriesHandler.SetTransition(true);
        m_colourTitle.SetBool("On", false);
        m_liveryTitle.SetBool("On", true);
    }

    //--------------------------------------------------
    public void ShowTabColours()
    {
        //--- Show colours
        if (m_playerLivery.HasPresetLivery)
        {
            // Mirrors ShowTabLiveries: a preset livery shows its message instead of the colours
            // panel.
            m_presetLiveryMessage.SetTrigger(k_transitionIn);
        }
        else
        {
            m_coloursHandler.SetTransition(true);
        }

        m_liveriesHandler.SetTransition(false);
        m_colourTitle.SetBool("On", true);
        m_liveryTitle.SetBool("On", false);
        // The owned panel is shown for owned decals, and the not-owned panel is always hidden on
        // the colours tab.
        if (m_playerLivery.Decals.IsOwned)
        {
            m_ownedButtonHandler.SetTransition(true);
        }
        m_notOwnedButtonHandler.SetTransition(false);
    }

    //--------------------------------------------------
    public void ShowPresets()
    {
        // Rebinds the slots to the current decal's presets each time the panel opens.
        SetupPresets(m_playerLivery.Decals.Presets);
        foreach (UILiveryPresetItem i in m_uiPresetItems)
        {
            i.SetPresetAnimState(true);
        }

        m_coloursHandler.SetTransition(false);
        m_Tabs.SetTrigger(k_transitionOut);
        m_colourPresets.SetTrigger(k_transitionIn);
        m_colourPresetsTitle.SetTrigger(k_transitionIn);
        m_presetsPanel.SetTrigger(k_transitionIn);
    }

    //--------------------------------------------------
    public void HidePresets()
    {
        // Reverses ShowPresets and refreshes the swatches and the save or purchase state from the
        // player livery.
        m_Tabs.SetTrigger(k_transitionIn);
        m_coloursHandler.SetTransition(true);
        OnLiveryUpdate();
        m_colourPresets.SetTrigger(k_transitionOut);
        m_colourPresetsTitle.SetTrigger(k_transitionOut);
        m_presetsPanel.SetTrigger(k_transitionOut);
    }

    //--------------------------------------------------
    public void ShowColourSelector(int colourIndex)
    {
        // Rejects any index outside 0 to 2; an index of 3 logs an error and opens nothing.
        if (colourIndex < 0 || colourIndex > 2)
        {
            Debug.LogError(string.Format("Liveries only support three colours (Primary, Secondary, Tertiary), {0} isn't between 0 and 2.", colourIndex));
            return;
        }

        foreach (UILiveryColourItem i in m_uiColourItems)
        {
            // Every colour item gets the slot index being edited; HideColourSelector and InitUI
            // set it back to -1.
            i.ColourIndex = colourIndex;
            i.SetColourAnimState(true);
        }
        m_colourSelectionButton.SetTrigger(k_transitionIn);
        m_ownedButtonHandler.SetTransition(false);
        m_coloursHandler.SetTransition(false);
        m_colourSelector.SetTrigger(k_transitionIn);
        m_colourSelectorTitle.SetTrigger(k_transitionIn);
        m_Tabs.SetTrigger(k_transitionOut);
    }

    //--------------------------------------------------
    private void InitUI()
    {
        // Clears every item's slot index to -1, as HideColourSelector does, before the tabs and
        // owned buttons are shown.
        foreach (UILiveryColourItem i in m_uiColourItems)
        {
            i.ColourIndex = -1;
        }

        OnLiveryUpdate();
        m_Tabs.SetTrigger(k_transitionIn);
        m_ownedButtonHandler.SetTransition(true);
        m_notOwnedButtonHandler.SetTransition(false);
    }

    //--------------------------------------------------
    public void HideColourSelector()
    {
        foreach (UILiveryColourItem i in m_uiColourItems)
        {
            i.ColourIndex = -1;
        }

        OnLiveryUpdate();
        m_colourSelectionButton.SetTrigger(k_transitionOut);
        m_coloursHandler.SetTransition(true);
        m_colourSelector.SetTrigger(k_transitionOut);
        m_colourSelectorTitle.SetTrigger(k_transitionOut);
        m_Tabs.SetTrigger(k_transitionIn);
        if (m_playerLivery.Decals.IsOwned)
        {
            m_ownedButtonHandler.SetTransition(true);
        }
    }

    //--------------------------------------------------
    private static void ClearChildren(Transform parent)
    {
        // childCount is read once before the loop. Destroy is deferred to the end of the frame, so
        // GetChild(j) still reaches every original child.
        for (int i = parent.childCount, j = 0; j < i; ++j)
        {
            Destroy(parent.GetChild(j).gameObject);
        }
    }
    #endregion

    //--------------------------------------------------
    #region Transisition Handler
    private class TransisitionHandler
    {
        /// <summary>
        /// Starts false, so a first SetTransition(false) fires nothing and a first
        /// SetTransition(true) fires TransitionIn.
        /// </summary>
        private bool m_active;

        private ZalnoviaAnimatedUI m_animatedUi;

        //--------------------------------------------------
        public TransisitionHandler(ZalnoviaAnimatedUI zalnoviaAnimatedUi)
        {
            m_animatedUi = zalnoviaAnimatedUi;
        }

        //--------------------------------------------------
        public void SetTransition(bool active)
        {
            // Triggers only on a change of state; two SetTransition(true) calls in a row fire
            // TransitionIn once.
            if (m_active != active)
            {
                if (active == true)
                {
                    m_animatedUi.SetTrigger(AnimationStrings.TransitionIn);
                }
                else
                {
                    m_animatedUi.SetTrigger(AnimationStrings.TransitionOut);
                }

                m_active = active;
            }
        }
    }
    #endregion

    //--------------------------------------------------
    #region Const Strings
    private static class AnimationStrings
    {
        public const string TransitionIn = "TransitionIn";
        public const string TransitionOut = "TransitionOut";
        public const string On = "On";
    }
    #endregion
}
