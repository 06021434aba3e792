/*
 * Shows one driver or component card in the generic card popup. It fills the header, the stat
 * comparisons and the button labels, and lets the player assign, buy or upgrade the card.
 * RefreshContent reloads the player's team loadout before the base refresh, which ends in refresh,
 * and refresh redraws the header and calls Select. When the card can be upgraded, Select shows the
 * next-level card against the current one. Assigning and upgrading change the shared m_teamLoadout
 * and then save it and raise LoadoutChanged. An upgrade waits for the card manager's callback,
 * shows a level-up popup, and then swaps the upgraded card into the loadout and redraws.
 */
using System.Collections;

using UnityEngine;

using TMPro;


public class UICardStatsPopup : UICardInfoPopup<UICardStatsPopup.Data>
{
    /// <summary>
    /// Adds no fields of its own. The driver, component, card and store flags all come from
    /// UICardInfoPopup.Data.
    /// </summary>
    public class Data : UICardInfoPopup.Data
    {
        public Data(LocalisationKeys title = LocalisationKeys.None, LocalisationKeys body = LocalisationKeys.None) : base(title, body)
        {
        }
    }

    [SerializeField, Header("Stats")]
    private UICardStats m_selectedStats;

    [SerializeField]
    private UICardStats m_equipped1Stats;

    [SerializeField]
    private UICardStats m_equipped2Stats;

    [SerializeField, Header("Store")]
    private ZalnoviaText m_leftInStore;

    /// <summary>
    /// Loaded in RefreshContent and used by Select, assignment and upgrade. IsEquipped and
    /// ShowCardInfoHeader fetch the loadout again themselves.
    /// </summary>
    private TeamLoadout m_teamLoadout;
    private int m_selectedIndex;

    public bool HasDriverData
    {
        get { return m_data != null && m_data.m_driver != null; }
    }

    public bool HasComponentData
    {
        get { return m_data != null && m_data.m_component != null; }
    }

    public override void RefreshContent(object payload)
    {
        // Loaded before the base call because the base call ends in refresh, and refresh calls
        // Select, which reads this loadout.
        m_teamLoadout = Game.SeriesList.GetPlayerLoadout();
        m_selectedIndex = 0;
        base.RefreshContent(payload);
    }

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        ShowCardInfoHeader();

        // only display if driver has been provided
        foreach (var go in m_visibleForDrivers)
        {
            go.SetActive(HasDriverData);
        }

        // only display if component has been provided
        foreach (var go in m_visibleForComponents)
        {
            go.SetActive(HasComponentData);
        }

        // An equipped card that is not offered in the store opens on details. Every other card
        // opens on compare, including an equipped card shown as a store item.
        if (IsEquipped() && !m_data.m_isStoreItem)
        {
            ShowDetailsView();
        }
        else
        {
            ShowCompareView();
        }
    }

    protected override void refresh()
    {
        base.refresh();
        // Restores the store flag that ShowUpgradeView may have cleared, when the data says the
        // card was saved as a store item.
        if (m_data.m_isStoreItemSaved)
        {
            m_data.m_isStoreItem = true;
        }

        ShowCardInfoHeader();
        Select(m_selectedIndex);
    }

    /// <summary>
    /// Calls the base hook rather than refresh and restores the store flag the same way. It passes
    /// true to the header so the IsStoreItem bool stays false while upgrading.
    /// </summary>
    protected override void refreshUpgrade()
    {
        base.refresh();
        if (m_data.m_isStoreItemSaved)
        {
            m_data.m_isStoreItem = true;
        }

        ShowCardInfoHeader(true);
        Select(m_selectedIndex);
    }

    protected override void ShowView(EView view)
    {
        base.ShowView(view);
        // Set after the base call so the bool matches the view that is now current.
        m_animatorCardInfo.SetBool("IsAssignView", m_currentView == EView.Compare);
    }

    private bool IsEquipped()
    {
        var loadout = Game.SeriesList.GetPlayerLoadout();
        // A missing component means the data is treated as a driver card.
        var isEquipped = m_data.m_component == null
            ? loadout.IsEquipped(m_data.m_driver)
            : loadout.IsEquipped(m_data.m_component);
        return isEquipped;
    }

    /// <summary>
    /// With both a driver and a component present, the component runs second, so its button labels
    /// overwrite the driver's. The index is only stored.
    /// </summary>
    public void Select(int index)
    {
        if (HasDriverData)
        {
            SelectDriver(m_data.m_driver);
        }

        if (HasComponentData)
        {
            SelectComponent(m_data.m_component);
        }

        m_selectedIndex = index;
    }

    private void SelectComponent(ComponentCard component)
    {
        var selectComponenet = component;
        ComponentCard compareComponent = null;

        var toUpgrade = CanUpgrade(component);
        // For example, a level 3 card with enough copies shows its level 4 card fetched by GUID,
        // compared against the level 3 card.
        if (toUpgrade)
        {
            selectComponenet = Game.CardManager.GetComponentCard(component.GUID, component.Level + 1);
            compareComponent = component;
        }

        m_selectedStats.Show(selectComponenet, compareComponent, toUpgrade);
        m_buttonAssign1.text = Game.Localise(LocalisationKeys.CARD_POPUP_BUTTON_ASSIGN_CAR);
        m_buttonAssign2.text = Game.Localise(LocalisationKeys.CARD_POPUP_BUTTON_ASSIGN_CAR);

        ShowCardStatsChange(m_equipped1Stats, component);
    }

    /// <summary>
    /// Predicts the car's totals if the component is swapped in: the car's stat minus the equipped
    /// component's share plus the new one's. Power, aero and grip are scaled by 100 and rounded;
    /// for example, 0.734 becomes 73, and swapping a part worth 20 for one worth 25 gives 78.
    /// Reliability is rounded but not scaled, and pit stop time is used unrounded. Each predicted
    /// value is passed before the current one.
    /// </summary>
    private void ShowCardStatsChange(UICardStats cardStats, ComponentCard component)
    {
        var currentComponent = m_teamLoadout.GetEquippedItem(component.ComponentType);

        var carPower = Mathf.RoundToInt(m_teamLoadout.Car.Power(1) * 100f);
        var carAero = Mathf.RoundToInt(m_teamLoadout.Car.Aero(1) * 100f);
        var carGrip = Mathf.RoundToInt(m_teamLoadout.Car.Grip(1) * 100f);
        var carTotalReliabilty = Mathf.RoundToInt(m_teamLoadout.Car.TotalReliability());
        var carPitStopTime = m_teamLoadout.Car.PitStopTime();

        var power = carPower - currentComponent.Power + component.Power;
        var aero = carAero - currentComponent.Aero + component.Aero;
        var grip = carGrip - currentComponent.Grip + component.Grip;
        var totalReliability = carTotalReliabilty - currentComponent.Reliability + component.Reliability;
        var pitStopTime = carPitStopTime - currentComponent.PitStopTime + component.PitStopTime;

        m_equipped1Stats.CompareComponentStats(
            power, carPower,
            aero, carAero,
            grip, carGrip,
            totalReliability, carTotalReliabilty,
            pitStopTime, carPitStopTime);
    }

    private void SelectDriver(DriverCard driver)
    {
        var selectDriver = driver;
        DriverCard compareDriver = null;

        var toUpgrade = CanUpgrade(driver);
        if (toUpgrade)
        {
            selectDriver = Game.CardManager.GetDriverCard(driver.GUID, driver.Level + 1);
            compareDriver = driver;
        }

        m_selectedStats.Show(selectDriver, compareDriver, toUpgrade);
        m_buttonAssign1.text = Game.Localise(LocalisationKeys.CARD_POPUP_BUTTON_ASSIGN_CAR_1);
        m_buttonAssign2.text = Game.Localise(LocalisationKeys.CARD_POPUP_BUTTON_ASSIGN_CAR_2);

        // The selected driver is compared against the current driver in each of the two slots.
        m_equipped1Stats.ShowOwned(driver, m_teamLoadout.Driver1, true);
        m_equipped2Stats.ShowOwned(driver, m_teamLoadout.Driver2, true);
    }

    /// <summary>
    /// CardsToUpgrade of 0 means there is no next level, so that card is never upgradable. For
    /// example, owning 10 with 8 needed gives true, and owning 5 gives false.
    /// </summary>
    private bool CanUpgrade(Card card)
    {
        // check if you have enough cards
        var ownedCards = Game.CardManager.GetCardRecordAmount(card.GUID);
        var cardsToUpgrade = card.CardsToUpgrade;
        var toUpgrade = cardsToUpgrade > 0 && ownedCards >= cardsToUpgrade;
        return toUpgrade;
    }

    private void ShowCardInfoHeader(bool forceToNotStoreItem = false)
    {
        var cardManager = Game.CardManager;
        var teamLoadout = Game.SeriesList.GetPlayerLoadout();

        Card card = null;
        var isEquipped = false;

        //setting these to default then changing them to true if they should be visible
        m_animatorCardInfo.SetBool("IsDriver", false);
        m_animatorCardInfo.SetBool("IsComponent", false);
        m_animatorCardInfo.SetBool("IsStock", false);
        m_animatorCardInfo.SetBool("IsReadyToUpgrade", false);
        // IsLocked is not reset here. It is only set inside the active-animator branch below.
        m_animatorCardInfo.SetBool("IsAssignView", false);
        m_animatorCardInfo.SetBool("IsNew", false);
        m_animatorCardInfo.SetBool("IsStoreItem", false);
        m_animatorCardInfo.SetBool("IsMaxLevel", false);
        m_animatorCardInfo.SetBool("IsEquipped", false);
        m_animatorCardInfo.SetBool("IsSoldOut", false);

        if (HasDriverData)
        {
            var driver = m_data.m_driver;
            card = m_data.Card;
            isEquipped = teamLoadout.IsEquipped(driver);
            m_driverIcon.sprite = Resources.Load<Sprite>(driver.Icon);
        }

        if (HasComponentData)
        {
            var component = m_data.m_component;
            card = m_data.Card;
            isEquipped = teamLoadout.IsEquipped(component);

            m_componentIcon.sprite = Game.Palette.ComponentImage(component);
        }

        // With neither a driver nor a component, the bools stay cleared and the texts keep their
        // old values.
        if (card == null)
        {
            return;
        }

        var names = card.FirstLastNames();
        var level = card.Level;
        var owned = cardManager.GetCardRecordAmount(card.GUID);
        var ownedLevel = cardManager.GetCardRecordLevel(card.GUID);
        var needsToUpgrade = card.CardsToUpgrade;
        var coinsToUpgrade = card.CoinsToUpgrade;
        var rarity = card.Rarity;
        var toUpgrade = needsToUpgrade > 0 && owned >= needsToUpgrade;
        // Looked up only for store items. A null result skips the sold-out bool and the purchase
        // button setup.
        var storeItem = !m_data.m_isStoreItem ? null : ZalnoviaSingleton<StoreManager>.Get.GetStoreItemForCard(m_data.Card.GUID);

        //if the animator is off, dont do any of the animation stuff
        if (m_animatorCardInfo.isActiveAndEnabled)
        {
            m_animatorCardInfo.SetBool("IsDriver", HasDriverData);
            m_animatorCardInfo.SetBool("IsComponent", HasComponentData);
            m_animatorCardInfo.SetBool("IsStock", card.IsStock);
            m_animatorCardInfo.SetBool("IsReadyToUpgrade", toUpgrade);
            // A record level of 0 turns on the locked state.
            m_animatorCardInfo.SetBool("IsLocked", ownedLevel == 0);
            m_animatorCardInfo.SetBool("IsAssignView", m_currentView == EView.Compare);
            m_animatorCardInfo.SetBool("IsMaxLevel", needsToUpgrade == 0);
            m_animatorCardInfo.SetBool("IsEquipped", isEquipped); // for looking at upgrades on an equipped car
            if (forceToNotStoreItem)
            {
                m_animatorCardInfo.SetBool("IsStoreItem", false);
            }
            else
            {
                m_animatorCardInfo.SetBool("IsStoreItem", m_data.m_isStoreItem); // Tells if the popup is for store car
            }

            m_animatorCardInfo.SetBool("IsSoldOut", storeItem != null && storeItem.IsSoldOut);
            // New means level 1 with exactly one copy owned.
            m_animatorCardInfo.SetBool("IsNew", level == 1 && owned == 1);
        }

        // Common cards show their type name in place of the second name part.
        if (rarity == Rarity.Common)
        {
            names[1] = card.GetTypeName();
        }

        if (HasComponentData)
        {
            m_cardName.text = string.Format(m_nameFormat, card.GetTypeName(), card.Name);
        }
        else
        {
            m_cardName.text = string.Format(m_nameFormat, names[0], names[1]);
        }

        m_cardLevel.text = level.ToString();
        // With no next level, the popup shows the max text and a full bar. Otherwise it shows
        // owned over needed: 3 of 8 gives "<b>3</b>/8" and a fill of 0.375. The float cast keeps
        // the division from truncating to 0.
        if (needsToUpgrade == 0)
        {
            m_cardOwned.text = ZalnoviaText.Localise(LocalisationKeys.POPUP_CARD_MAX);
            m_cardUpgradeProgress.fillAmount = 1;
        }
        else
        {
            m_cardOwned.text = string.Format("<b>{0}</b>/{1}", owned, needsToUpgrade);
            m_cardUpgradeProgress.fillAmount = (float) owned/needsToUpgrade;
        }

        m_lockedSeriesMessage.text = Game.Localise(LocalisationKeys.CARDSTATSPOPUP_SERIES_UNLOCK, card.Series);
        m_foundInSeriesMessage.text = Game.Localise(LocalisationKeys.CARDSTATSPOPUP_SERIES_UNLOCK, card.Series);

        m_cardRarityName.text = Game.Palette.GetRarityName(rarity);
        m_rarityHeader.sprite = Game.Palette.CardRarityHeaderImage(rarity, false);

        // Without a store item, the left-in-store text and the purchase button keep whatever they
        // held before.
        if (storeItem != null)
        {
            m_leftInStore.text = Game.Localise(LocalisationKeys.CARDSTATSPOPUP_ASSETSLEFT,
                    storeItem.LeftToBuy.ToString("N0"));
            m_buttonPurchase.SetupPurchase(storeItem);
        }

        UpdateUpgradeButton(level, owned, needsToUpgrade, coinsToUpgrade);
    }

    /// <summary>
    /// For example, needing 8 cards while owning 5 hides the button, and the tip asks for 3 more.
    /// Needing 0 empties the tip. Owning 8 or more shows the ready tip and sets the coin cost on
    /// the button.
    /// </summary>
    private void UpdateUpgradeButton(int level, int ownedCards, int cardsToUpgrade, int coinsToUpgrade)
    {
        //upgrade cards owned to the current level of the card to open upgrade button whilst you are on an equipped car
        var canUpgrade = cardsToUpgrade > 0 && ownedCards >= cardsToUpgrade;
        m_upgradeButtonEquipped.gameObject.SetActive(canUpgrade);
        // This is the only place the button is made interactable again after UpgradeSelected
        // disables it.
        m_upgradeButtonEquipped.Button.interactable = canUpgrade;
        if (m_upgradeBar.isActiveAndEnabled)
        {
            m_upgradeBar.SetBool("IsReadyToUpgrade", canUpgrade);
        }

        if (canUpgrade)
        {
            m_upgradeTip.text = ZalnoviaText.Localise(LocalisationKeys.CARD_UPGRADE_READY_TIP);
            m_upgradeButtonEquipped.SetupPurchase(coinsToUpgrade, false);
        }
        else if (cardsToUpgrade == 0)
        {
            m_upgradeTip.text = string.Empty;
        }
        else
        {
            var cardsToGet = cardsToUpgrade - ownedCards;
            m_upgradeTip.text = ZalnoviaText.Localise(LocalisationKeys.POPUP_CARDS_REQUIRED_FOR_UPGRADE, cardsToGet);
        }
    }

    public void PurchaseCard()
    {
        if (m_data.m_isStoreItem)
        {
            var storeItem = ZalnoviaSingleton<StoreManager>.Get.GetStoreItemForCard(m_data.Card.GUID);
            if (storeItem != null)
            {
                // refresh is handed to PurchaseItem as a callback.
                ZalnoviaSingleton<StoreManager>.Get.PurchaseItem(storeItem, true, refresh);
            }
            else
            {
                Debug.LogError("[CardPopup] Couldn't find a store item for card: " + m_data.Card.GUID);
            }
        }
        else
        {
            Debug.LogError("[CardPopup] Trying to purchase a car for a non-store-item");
        }
    }

    /// <summary>
    /// Slot 0 and slot 1 are the two driver slots. Components ignore the slot. The loadout is saved
    /// and the popup closes in every case, even after the error for an unknown slot.
    /// </summary>
    public void AssignToSlot(int slot)
    {
        if (HasDriverData)
        {
            var driver = m_data.m_driver;

            if (slot == 0)
            {
                // Driver2 steps up
                if (m_teamLoadout.Driver2.GUID == driver.GUID)
                {
                    m_teamLoadout.Driver2 = m_teamLoadout.Driver1;
                }

                m_teamLoadout.Driver1 = driver;
                // The static index is set before the event is routed.
                UICardsScreenDriversOverlay.DriverChangedIndex = 0;
                EventRouter.Global.RouteEvent(MultiplayerEventCode.AssignDriver, 0);
            }
            else if (slot == 1)
            {
                // Driver1 steps up
                if (m_teamLoadout.Driver1.GUID == driver.GUID)
                {
                    m_teamLoadout.Driver1 = m_teamLoadout.Driver2;
                }

                m_teamLoadout.Driver2 = driver;
                UICardsScreenDriversOverlay.DriverChangedIndex = 1;
                EventRouter.Global.RouteEvent(MultiplayerEventCode.AssignDriver, 1);
            }
            else
            {
                Debug.LogError("Can't assign driver to slot " + slot);
            }
        }

        if (HasComponentData)
        {
            var component = m_data.m_component;
            m_teamLoadout.SetEquippedComponent(component);
            UICardsScreenComponentsOverlay.ComponentChanged = component.ComponentType;
            EventRouter.Global.RouteEvent(MultiplayerEventCode.EquipCard, component);
        }

        SaveLoadout();

        Close();
    }

    /// <summary>
    /// Upgrades the driver if there is one, otherwise the component. If the player cannot afford
    /// it, the not-enough-currency popup opens instead. While the card manager works, the button is
    /// disabled and a loading popup is shown. The callback closes the loading popup and, on
    /// success, starts the upgrade animation.
    /// </summary>
    public void UpgradeSelected() //actually upgrade the card with stored info
    {
        Card card = m_data.m_driver;
        if (card == null)
        {
            card = m_data.m_component;
        }

        if (Game.SessionState.CanAfford(card) == false)
        {
            var data = new UINotEnoughCurrencyPopup.Data(false);
            ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, data);
        }
        else
        {
            var guid = card.GUID;

            if (string.IsNullOrEmpty(guid))
            {
                ZalnoviaCore.LogError("[UICardStatsPopup] - guid is null when trying to upgrade a card.");
                return;
            }

            m_upgradeButtonEquipped.Button.interactable = false;
            ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);
            Game.CardManager.UpgradeItem(guid, (success) =>
            {
                ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
                if (success)
                {
                    StartCoroutine(UpgradeCardWithAnimation());
                    if (m_teamLoadout.IsEquipped(m_data.m_component))
                    {
                        m_teamLoadout.SetEquippedComponent(m_data.m_component);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Opens the level-up popup and waits one second of scaled time. Then it puts the Level + 1
    /// card into every loadout place holding the same GUID, with both driver slots checked. The
    /// data is reloaded from the card's GUID, the loadout is saved, and the view returns to compare
    /// and redraws.
    /// </summary>
    private IEnumerator UpgradeCardWithAnimation()
    {
        ShowUpgradeAnimation();
        yield return new WaitForSeconds(1f);

        if (HasDriverData)
        {
            var driver = m_data.m_driver;
            var driverGuid = driver.GUID;
            var newDriver = Game.CardManager.GetDriverCard(driverGuid, driver.Level + 1);
            if (driverGuid == m_teamLoadout.Driver1.GUID)
            {
                m_teamLoadout.Driver1 = newDriver;
            }

            if (driverGuid == m_teamLoadout.Driver2.GUID)
            {
                m_teamLoadout.Driver2 = newDriver;
            }
        }

        if (HasComponentData)
        {
            var component = m_data.m_component;
            var componentGuid = component.GUID;
            var newComponent = Game.CardManager.GetComponentCard(componentGuid, component.Level + 1);
            if (m_teamLoadout.IsEquipped(component))
            {
                m_teamLoadout.SetEquippedComponent(newComponent);
            }
        }

        m_data.SetCard(m_data.Card.GUID);

        SaveLoadout();

        ShowCompareView();
        refresh();
    }

    /// <summary>
    /// Saves first so listeners of LoadoutChanged see the stored loadout.
    /// </summary>
    private void SaveLoadout()
    {
        m_teamLoadout.Save();
        EventRouter.Global.RouteEvent(F1EventCode.LoadoutChanged);
    }

    private void ShowUpgradeAnimation()
    {
        ZalnoviaScreenManager.OpenPopup(PopupNames.LevelUpPopup, m_data);
    }
}
