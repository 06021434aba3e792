/*
 * Shows the player's six equipped car components as cards, together with the card lists and car
 * stats, and refreshes them when the loadout or inventory changes and on the first opening. Update
 * runs only while the screen is open. Each frame it brings the list for the focused equipped card
 * forward and moves the stat numbers toward their latest values. A mouse release starts checks,
 * run a frame later, that unfocus cards the click did not focus. The public static
 * ComponentChanged, when set before a refresh, plays the equip animation on the matching card and
 * is then cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICardsScreenComponentsOverlay : ZalnoviaScreenBase
{
    [Header("Cards Screen - Components Overlay")]
    [SerializeField] private GameObject m_cardPrefab;
    [SerializeField] private Transform m_scrollViewContent;

    [Header("Components")]
    [SerializeField] private Transform m_anchorRearWing;
    [SerializeField] private Transform m_anchorGearbox;
    [SerializeField] private Transform m_anchorBrakes;
    [SerializeField] private Transform m_anchorEngine;
    [SerializeField] private Transform m_anchorSuspension;
    [SerializeField] private Transform m_anchorFrontwing;

    [Header("Component Lists")]
    [SerializeField] private Transform m_rearWing;
    [SerializeField] private Transform m_gearbox;
    [SerializeField] private Transform m_brakes;
    [SerializeField] private Transform m_engine;
    [SerializeField] private Transform m_suspension;
    [SerializeField] private Transform m_frontWing;

    [SerializeField] private AnimatedNumber m_statPower;
    [SerializeField] private AnimatedNumber m_statAero;
    [SerializeField] private AnimatedNumber m_statGrip;
    [SerializeField] private AnimatedNumber m_statReliability;
    [SerializeField] private ZalnoviaTextPro m_statPitStopTime;
    [Header("Car Stats")]
    [SerializeField] private float m_statsValueAnimationSpeed = 1f;

    /// <summary>
    /// Both event subscriptions made in Awake are kept here so OnDestroy can dispose them and stop
    /// Refresh from running on a destroyed screen.
    /// </summary>
    private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();
    /// <summary>
    /// Filled lazily on the first Refresh, including inactive children, and reused afterwards, so
    /// lists added later are not picked up.
    /// </summary>
    private UICardList[] m_cardLists;
    /// <summary>
    /// Remembers which component list was last brought forward, so a card that stays focused does
    /// not reorder the hierarchy every frame; starting at Brakes means focusing the brakes card
    /// first moves nothing.
    /// </summary>
    private CarComponentType m_selectedType = CarComponentType.Brakes;

    private UILootCard m_equippedBrakes;
    private UILootCard m_equippedGearbox;
    private UILootCard m_equippedRearWing;
    private UILootCard m_equippedFrontWing;
    private UILootCard m_equippedSuspension;
    private UILootCard m_equippedEngine;

    /// <summary>
    /// Makes OnWillTransitionIn refresh only on the first opening; later refreshes come from the
    /// loadout and inventory events.
    /// </summary>
    private bool m_didRefreshFirstTime = false;

    public static ComponentCard.CarpartType? ComponentChanged = null;

    protected override void Awake()
    {
        base.Awake();

        // One card per anchor is created once here, and Refresh only fills it in, so the card
        // objects persist for the screen's lifetime.
        m_equippedBrakes = UILootCard.CreateCard(m_cardPrefab, m_anchorBrakes);
        m_equippedGearbox = UILootCard.CreateCard(m_cardPrefab, m_anchorGearbox);
        m_equippedRearWing = UILootCard.CreateCard(m_cardPrefab, m_anchorRearWing);
        m_equippedFrontWing = UILootCard.CreateCard(m_cardPrefab, m_anchorFrontwing);
        m_equippedSuspension = UILootCard.CreateCard(m_cardPrefab, m_anchorSuspension);
        m_equippedEngine = UILootCard.CreateCard(m_cardPrefab, m_anchorEngine);

        // Refresh takes an optional payload, so it can serve directly as the event handler and
        // still be called with no argument.
        m_subscriptions.Add(EventRouter.Global.Subscribe(Refresh, F1EventCode.LoadoutChanged));
        m_subscriptions.Add(EventRouter.Global.Subscribe(Refresh, F1EventCode.InventoryChanged));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        m_subscriptions.ForEach(subscription => subscription.Dispose());
        m_subscriptions.Clear();
    }

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        if (!m_didRefreshFirstTime)
        {
            m_didRefreshFirstTime = true;

            Refresh();
        }
    }

    private void Update()
    {
        if (!IsOpen)
        {
            return;
        }

        // Each card gets its own coroutine, and each coroutine waits one frame before deciding
        // whether to unfocus its card.
        if (Input.GetMouseButtonUp(0))
        {
            StartCoroutine(CheckCardPress(m_equippedBrakes));
            StartCoroutine(CheckCardPress(m_equippedGearbox));
            StartCoroutine(CheckCardPress(m_equippedRearWing));
            StartCoroutine(CheckCardPress(m_equippedFrontWing));
            StartCoroutine(CheckCardPress(m_equippedSuspension));
            StartCoroutine(CheckCardPress(m_equippedEngine));
        }

        // The calls run in a fixed order, so if several cards are focused in the same frame, the
        // last matching call decides the selected type for that frame.
        CheckAndMoveComponentType(m_equippedBrakes, m_brakes, CarComponentType.Brakes);
        CheckAndMoveComponentType(m_equippedGearbox, m_gearbox, CarComponentType.Gearbox);
        CheckAndMoveComponentType(m_equippedRearWing, m_rearWing, CarComponentType.RearWing);
        CheckAndMoveComponentType(m_equippedFrontWing, m_frontWing, CarComponentType.FrontWing);
        CheckAndMoveComponentType(m_equippedSuspension, m_suspension, CarComponentType.Suspension);
        CheckAndMoveComponentType(m_equippedEngine, m_engine, CarComponentType.Engine);

        UpdateAnimatedStat(m_statAero);
        UpdateAnimatedStat(m_statGrip);
        UpdateAnimatedStat(m_statPower);
        UpdateAnimatedStat(m_statReliability);
    }

    private void CheckAndMoveComponentType(UILootCard card, Transform list, CarComponentType type)
    {
        if (card.IsFocused && m_selectedType != type)
        {
            m_selectedType = type;
            // Sibling index 1 places the list directly after its parent's first child.
            list.SetSiblingIndex(1);
        }
    }

    private IEnumerator CheckCardPress(UILootCard card)
    {
        // Waiting a frame lets the press that ended this frame register focus first; a card that
        // was already focused and was not focused by this click is then unfocused.
        yield return null;

        if (card.IsFocused && !card.IsFocusedThisFrame)
        {
            card.Unfocus();
        }
    }

    public void Refresh(object payload = null)
    {
        TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();

        // The true argument includes inactive children, so lists under hidden objects are
        // refreshed too.
        if (m_cardLists == null)
            m_cardLists = GetComponentsInChildren<UICardList>(true);

        foreach (UICardList list in m_cardLists)
        {
            list.Refresh();
        }

        // displayEquipped returns early for a missing component or empty GUID, which leaves that
        // card showing whatever it held before.
        displayEquipped(m_equippedBrakes, loadout.Car.m_brakes.ToCard());
        displayEquipped(m_equippedGearbox, loadout.Car.m_gearbox.ToCard());
        displayEquipped(m_equippedRearWing, loadout.Car.m_rearWing.ToCard());
        displayEquipped(m_equippedFrontWing, loadout.Car.m_frontWing.ToCard());
        displayEquipped(m_equippedSuspension, loadout.Car.m_suspension.ToCard());
        displayEquipped(m_equippedEngine, loadout.Car.m_engine.ToCard());

        // Runs after the cards are filled, so the equip animation plays on the newly shown
        // component.
        PingEquippedCard();

        // Car ratings are scaled by 100 and rounded, e.g. an Aero of 0.734 is shown as 73;
        // reliability is rounded without scaling.
        UpdateCarStat(m_statAero, Mathf.RoundToInt(loadout.Car.Aero(1f) * 100f));
        UpdateCarStat(m_statGrip, Mathf.RoundToInt(loadout.Car.Grip(1f) * 100f));
        UpdateCarStat(m_statPower, Mathf.RoundToInt(loadout.Car.Power(1f) * 100f));
        UpdateCarStat(m_statReliability, Mathf.RoundToInt(loadout.Car.TotalReliability()));
        // The "N2" format gives two decimals, e.g. 3.456 becomes "3.46s", with separators set by
        // the current culture.
        m_statPitStopTime.text = loadout.Car.PitStopTime().ToString("N2") + "s";
    }

    private void UpdateCarStat(AnimatedNumber animatedNumber, int newValue)
    {
        // A start value of zero counts as never set, so the first value snaps into place with no
        // animation. E.g. the first refresh with 73 gives start 73 and end 73; a later 80 animates
        // from 73 to 80. A stat whose shown value is 0 keeps snapping.
        if (Mathf.Approximately(animatedNumber.StartValue, 0f))
        {
            animatedNumber.SetStartEnd(newValue, newValue);
        }
        else
        {
            animatedNumber.SetStartEnd(animatedNumber.EndValue, newValue);
        }

        // Resetting the lerp to 0 restarts the animation, which UpdateAnimatedStat then advances
        // each frame.
        animatedNumber.LerpValue = 0f;
    }

    private void UpdateAnimatedStat(AnimatedNumber animatedNumber)
    {
        if (animatedNumber.LerpValue < 1f)
        {
            // At speed 1 the lerp runs from 0 to 1 in one second, and at speed 2 in half a second;
            // Clamp01 stops it at 1 so the check above stops advancing it.
            float lerpValue = animatedNumber.LerpValue + m_statsValueAnimationSpeed * Time.deltaTime;
            animatedNumber.LerpValue = Mathf.Clamp01(lerpValue);
        }
    }

    private void PingEquippedCard()
    {
        if (ComponentChanged != null)
        {
            ComponentCard.CarpartType type = ComponentChanged.Value;
            // Moves the scroll content back to a zero local position before the equip animation
            // plays.
            m_scrollViewContent.localPosition = Vector3.zero;

            switch (type)
            {
                case ComponentCard.CarpartType.Brakes:
                    m_equippedBrakes.PlayEquip();
                    break;
                case ComponentCard.CarpartType.Engine:
                    m_equippedEngine.PlayEquip();
                    break;
                case ComponentCard.CarpartType.FrontWing:
                    m_equippedFrontWing.PlayEquip();
                    break;
                case ComponentCard.CarpartType.Gearbox:
                    m_equippedGearbox.PlayEquip();
                    break;
                case ComponentCard.CarpartType.RearWing:
                    m_equippedRearWing.PlayEquip();
                    break;
                case ComponentCard.CarpartType.Suspension:
                    m_equippedSuspension.PlayEquip();
                    break;
            }

            // Cleared after use so a change animates only once; a value that matches none of the
            // cases is cleared without any animation.
            ComponentChanged = null;
        }
    }

    private void displayEquipped(UILootCard uiCard, ComponentCard component)
    {
        if (component == null || string.IsNullOrEmpty(component.GUID))
        {
            return;
        }
        CardManager cardManager = Game.CardManager;
        int cardLevel = cardManager.GetCardRecordLevel(component.GUID);
        int cardAmount = cardManager.GetCardRecordAmount(component.GUID);
        // The player's own card record is preferred, since it holds their version of the card; the
        // loadout's card is the fallback when the player has none.
        ComponentCard card = cardManager.GetPlayerCard<ComponentCard>(component.GUID);

        card = card == null ? component : card;

        uiCard.SetItem(card, cardAmount, cardLevel, false);
        // Press-to-focus is what sets the IsFocused state that Update and CheckCardPress rely on.
        uiCard.SetPressToFocus(true);
    }
}
