/*
 * Lists every ordered boost card as a UIBoost and lets the player equip or unequip one for the car
 * chosen by the int payload, where 0 is the driver and any other value is the partner. The list is
 * rebuilt from scratch on each inventory change and after each equip command.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UIEquipBoostPopup : ZalnoviaScreenBase
{
    [SerializeField]
    [Header("Equip Boost Popup")]
    ZalnoviaTextPro m_title;
    [SerializeField]
    UnityEngine.UI.LayoutGroup m_layoutGroup;
    [SerializeField]
    UIBoost m_boostPrefab;

    /// <summary>
    /// Car index passed to CmdSetBoost; only 0 is treated as the driver when choosing the title and
    /// the current boost.
    /// </summary>
    int m_driverIndex = 0;

    UIBoost m_currentHighlightedBoost;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        SubscribeToEvent(RefreshBoosts, F1EventCode.InventoryChanged);
    }

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);

        if (payload is int)
        {
            m_driverIndex = (int)payload;
            m_title.text = Game.Localise(m_driverIndex == 0 ? LocalisationKeys.DRIVER_CARDS : LocalisationKeys.VIEW_TOP_TITLE_PARTNERS);
            RefreshBoosts();
        }
    }

    void RefreshBoosts()
    {
        List<BoostCard> boostCards = Game.CardManager.OrderedBoosts;

        m_layoutGroup.enabled = true;
        // DestroyImmediate removes the child at once, so childCount drops on each pass. Unity's
        // deferred Destroy would leave the count unchanged and the loop would not end.
        while (m_layoutGroup.transform.childCount > 0)
        {
            DestroyImmediate(m_layoutGroup.transform.GetChild(0).gameObject);
        }
        foreach (BoostCard card in boostCards)
        {
            UIBoost boost = UIBoost.Instantiate(m_boostPrefab, m_layoutGroup.transform);
            boost.ShowInEquip(card);
            boost.OnSelect += SelectBoost;
            boost.OnHighlighted += OnHighlighted;
        }

        // The layout group stays enabled for one frame to place the new items. It is then
        // disabled, so OnHighlighted moving an item to last sibling changes only its draw order
        // and not its position.
        StartCoroutine(DisableLayoutGroup());
    }

    IEnumerator DisableLayoutGroup()
    {
        yield return null;
        m_layoutGroup.enabled = false;
    }

    void OnHighlighted(UIBoost highlighted)
    {
        if (m_currentHighlightedBoost != null && m_currentHighlightedBoost != highlighted)
        {
            m_currentHighlightedBoost.SetEquipSelectState(false);
        }
        m_currentHighlightedBoost = highlighted;
        m_currentHighlightedBoost.transform.SetAsLastSibling();
    }

    void SelectBoost(UIBoost uiBoost, string guid)
    {
        int cardRecordAmount = Game.CardManager.GetCardRecordAmount(guid);

        // Boosts with no owned cards can be neither equipped nor unequipped.
        if (cardRecordAmount <= 0)
        {
            return;
        }

        string currentBoost = Game.Race.Cars.GetLocalPlayerCar(0).BoostGuid;
        string currentPartnerBoost = Game.Race.Cars.GetLocalPlayerCar(1).BoostGuid;

        // Tapping a boost already equipped on either car unequips it from the car that holds it.
        if (guid == (m_driverIndex == 0 ? currentBoost : currentPartnerBoost))
        {
            UnequipBoost();
        }
        else if (guid == currentBoost || guid == currentPartnerBoost)
        {
            Game.Race.CmdSetBoost(m_driverIndex == 0 ? 1 : 0, string.Empty);
            RefreshBoosts();
        }
        else
        {
            EquipBoost(guid);
        }
    }

    void UnequipBoost()
    {
        Game.Race.CmdSetBoost(m_driverIndex, string.Empty);
        RefreshBoosts();
    }

    void EquipBoost(string guid)
    {
        Game.Race.CmdSetBoost(m_driverIndex, guid);
        RefreshBoosts();
    }
}
