/*
 * Rebuilds a list of boost items under a parent each time the screen is about to transition in,
 * and whenever the inventory-changed event fires. The subscription is made in Awake and disposed
 * in OnDestroy, so the list can also refresh while the screen is not showing. Each rebuild
 * destroys all existing children and then creates one item per ordered boost; selecting an item
 * opens the buy-boost popup for its guid.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary> Controls displaying and opening all boosts in game.
/// 
/// <seealso cref="ZalnoviaScreenBase"/> <seealso cref="UIBoost"/>
/// </summary>
public class UICardsScreenBoostsOverlay : ZalnoviaScreenBase
{
    [Header("Cards Screen - Boosts Overlay")]

    [SerializeField] private UIBoost m_boostPrefab;
    [SerializeField] private Transform m_boostsParent;

    #region Initialise

    List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    protected override void Awake()
    {
        base.Awake();

        m_subscriptions.Add(EventRouter.Global.Subscribe(Refresh, F1EventCode.InventoryChanged));
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        m_subscriptions.ForEach(subscription => subscription.Dispose());
        m_subscriptions.Clear();
    }

    #endregion //Initialise

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();
        Refresh();
    }
    
    private void Refresh()
    {
        while (m_boostsParent.childCount > 0)
        {
            // DestroyImmediate removes the child at once, so childCount falls on each pass; a
            // deferred Destroy would leave the count unchanged and the loop would never end.
            DestroyImmediate(m_boostsParent.GetChild(0).gameObject);
        }

        List<BoostCard> boosts = Game.CardManager.OrderedBoosts;
        
        for (int i = 0, length = boosts.Count; i < length; i++)
        {
            UIBoost boost = Instantiate(m_boostPrefab, m_boostsParent);
            boost.gameObject.SetActive(true);
            boost.ShowAsInventoryItem(boosts[i]);
            boost.OnSelect += SelectBoost;
        }
    }
    
    private void SelectBoost(UIBoost uiBoost, string guid)
    {
        UIBuyBoostPopup.Data data = new UIBuyBoostPopup.Data(guid, null, true);
        ZalnoviaScreenManager.OpenPopup(PopupNames.BuyBoostPopup, data);
    }
}
