/*
 * Shows a popup for buying one boost: its name, icon and owned count, one effect row per modifier,
 * and one purchase row per store offer, sorted by amount. Data names the boost either directly or
 * through a store item. OnDataReceived resolves the boost card, and Refresh rebuilds all three
 * sections. Rows are cloned from hidden templates, and each purchase row listens on the global
 * event router for currency changes until the popup transitions out or the rows are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIBuyBoostPopup : ZalnoviaScreenBase<UIBuyBoostPopup.Data>
{
    [Header("Buy Boost Popup")]

    [SerializeField]
    private ZalnoviaText m_boostName;

    [SerializeField]
    private ZalnoviaImage m_boostIcon;
    
    [SerializeField]
    private ZalnoviaText m_ownedLabel;

    [Header("Effects")]
    [SerializeField]
    private Transform m_boostEffectsParent;

    [SerializeField]
    private UIBoostEffect m_boostEffect;

    [Header("Store Items")]

    [SerializeField]
    private Transform m_storeItemsParent;

    [SerializeField]
    private UIBuyBoostItem m_storeItem;

    private BoostCard m_boost;

    private List<UIBuyBoostItem> boostItems;

    /// <summary>
    /// The templates are moved under the first canvas and hidden. This keeps the child-clearing
    /// loops in ShowBoostEffects and ShowBoostStoreItems from destroying them, and keeps them out
    /// of view.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_boostEffect.transform.SetParent(Canvases[0].transform);
        m_boostEffect.gameObject.SetActive(false);

        m_storeItem.transform.SetParent(Canvases[0].transform);
        m_storeItem.gameObject.SetActive(false);
    }

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        m_boost = Game.CardManager.GetBoostCard(data.BoostId);

        Refresh();
    }

    /// <summary>
    /// Keeps the owned count current: an inventory change reruns ShowBoostInfo without rebuilding
    /// the rows.
    /// </summary>
    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        SubscribeToEvent(ShowBoostInfo, F1EventCode.InventoryChanged);
    }

    /// <summary>
    /// Each purchase row also receives this method, so a purchase rebuilds the whole popup.
    /// </summary>
    void Refresh()
    {
        ShowBoostInfo();
        ShowBoostEffects();
        ShowBoostStoreItems();
    }

    private void ShowBoostInfo()
    {
        int boostOwnedCount = Game.CardManager.GetCardRecordAmount(m_boost.GUID);

        m_boostName.text = m_boost.LocalisedName;
        m_boostIcon.sprite = Resources.Load<Sprite>(m_boost.Icon);
        m_ownedLabel.text = Game.Localise(LocalisationKeys.GENERAL_OWNED_COUNT, boostOwnedCount); 
    }

    private void ShowBoostEffects()
    {
        BoostModifier[] modifiers = m_boost.Modifiers();

        // DestroyImmediate is needed because Destroy only takes effect at the end of the frame.
        // With Destroy, childCount would never drop and the loop would not end.
        while(m_boostEffectsParent.childCount > 0)
        {
            DestroyImmediate(m_boostEffectsParent.GetChild(0).gameObject);
        }

        foreach(BoostModifier modifier in modifiers)
        {
            UIBoostEffect effect = Instantiate(m_boostEffect, m_boostEffectsParent);

            effect.gameObject.SetActive(true);
            effect.SetEffect(modifier, showPercent: false);
        }
    }

    private void ShowBoostStoreItems()
    {
        while (m_storeItemsParent.childCount > 0)
        {
            DestroyImmediate(m_storeItemsParent.GetChild(0).gameObject);
        }

        var storeItems = ZalnoviaSingleton<StoreManager>.Get.GetBoostStoreItems(m_boost.GUID);
        // Offers are shown in ascending Amount order, smallest bundle first.
        storeItems = storeItems.OrderBy(storeItem => storeItem.Amount).ToArray();

        // The handlers of the rows about to be replaced are removed first, so the global router
        // stops calling Refresh on destroyed rows.
        if (boostItems != null)
        {
            foreach (UIBuyBoostItem oldItem in boostItems)
                EventRouter.Global.RemoveHandlerForAll(oldItem.Refresh);
        }

        boostItems = new List<UIBuyBoostItem>(storeItems.Length);

        foreach (StoreItem storeItem in storeItems)
        {
            UIBuyBoostItem item = Instantiate(m_storeItem, m_storeItemsParent);

            item.gameObject.SetActive(true);
            item.SetItem(storeItem, m_data.SendToStoreIfNotEnoughCurrency, new Action(Refresh));

            boostItems.Add(item);

            EventRouter.Global.Subscribe(item.Refresh, F1EventCode.CurrencyChanged);
        }
    }

    /// <summary>
    /// Unsubscribes every row from the global router and clears the list, so a later rebuild has
    /// nothing stale to remove.
    /// </summary>
    public override void OnWillTransitionOut()
    {
        if (boostItems == null)
            return;

        foreach (UIBuyBoostItem boostItem in boostItems)
            EventRouter.Global.RemoveHandlerForAll(boostItem.Refresh);

        boostItems = null;
    }

    public class Data : ZalnoviaPopupData
    {
        public string BoostId;
        public string StoreItemId;
        public bool SendToStoreIfNotEnoughCurrency;

        /// <summary>
        /// Either id may be given. When only the store item id is set, the boost id is looked up
        /// from it, so that OnDataReceived has a BoostId to resolve.
        /// </summary>
        public Data(string boostId, string storeItemId, bool sendToStore)
            : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            BoostId = boostId;
            StoreItemId = storeItemId;
            SendToStoreIfNotEnoughCurrency = sendToStore;

            //Only ever expecting 1 store offer per boost
            if (string.IsNullOrEmpty(BoostId) && !string.IsNullOrEmpty(StoreItemId))
            {
                BoostId = ZalnoviaSingleton<StoreManager>.Get.GotBoostItemIdFromStoreItemId(StoreItemId);                
            }
        }
    }
}
