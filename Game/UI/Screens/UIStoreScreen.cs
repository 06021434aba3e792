/*
 * Builds and maintains a scrollable store with six sections (cards, special offers, crates,
 * boosts, gold, cash), filled from the StoreManager singleton. Awake hides the template prefabs
 * and subscribes to router events. It then builds every section at once if the manager is ready,
 * or later through its OnReady event. Change events re-run a section's Show method with isRefresh
 * true, which updates existing item views in place when the counts match and rebuilds the section
 * otherwise. After building, the content height is summed from the active sections, and
 * GoToSection scrolls by moving the content to a section's local y. The static Show entry point
 * either routes an event to an already-open store or navigates to it with a Data naming the
 * section.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
    public class UIStoreScreen : ZalnoviaScreenBase<UIStoreScreen.Data>
    {
        /// <summary>
        /// Navigation payload read in OnDataReceived; the default NONE matches no case in
        /// GoToSection, so posY stays 0 plus top padding.
        /// </summary>
        public class Data : ZalnoviaScreenData 
        {
            public EStoreSection Section;

            public Data(EStoreSection section = EStoreSection.NONE)
            {
                Section = section;
            }
        }

        [SerializeField]
        [Header("Store Screen")]
        private ScrollRect m_mainScrollRect;

        [SerializeField]private RectTransform m_mainContentArea;

        [Header("Daily Cards")]
        [SerializeField]private RectTransform m_cardsSection;
        [SerializeField]private Transform m_cardItemsParent;
        [SerializeField]private UIStoreItemCard m_cardPrefab;
        [SerializeField]private CountdownTimer m_cardsCountdown;

        [SerializeField]
        [Header("Special Offfer")]
        private RectTransform m_offerSection;
        [SerializeField]private Transform m_offerItemsParent;
        [SerializeField]private UIStoreOfferItem m_offerItemPrefab;

        [Header("Crates")]
        [SerializeField]private RectTransform m_cratesSection;
        [SerializeField]private Transform m_crateItemsParent;
        [SerializeField]private UIStoreItemCrate m_cratePrefab;
        
        [Header("Boosts")]
        [SerializeField] private RectTransform m_boostsSection;
        [SerializeField]private Transform m_boostItemsParent;
        [SerializeField]private UIStoreItemBoost m_boostPrefab;

        [Header("Gold")]
        [SerializeField]private RectTransform m_goldSection;
        [SerializeField]private Transform m_goldItemsParent;
        [SerializeField]private UIStoreItemCurrency m_goldPrefab;
        /// <summary>
        /// Static copy of the gold prefab so the public static ShowSoftCurrency can run without an
        /// instance; it is set in Awake, so it holds the prefab of the last store screen to wake.
        /// </summary>
        private static UIStoreItemCurrency m_goldItemPrefab;

        [Header("Cash")]
        [SerializeField]private RectTransform m_cashSection;
        [SerializeField]private Transform m_cashItemsParent;
        [SerializeField]private UIStoreItemCurrency m_cashPrefab;
        /// <summary>
        /// Static copy of the cash prefab used by the static ShowPremiumCurrency, set in Awake like
        /// the gold one.
        /// </summary>
        private static UIStoreItemCurrency m_cashItemPrefab;
        
        [Tooltip("When calculating the height of all the store sections, add this to account for any spacing needed")]
        [SerializeField]private float m_contentAreaExtraHeight = 100;

        /// <summary>
        /// True only while CreateStoreItems is attached to StoreManager.OnReady, so OnDestroy
        /// removes the handler only when it was added.
        /// </summary>
        private bool m_didSubscribe = false;
        
        /// <summary>
        /// Router subscriptions made in Awake, disposed and cleared in OnDestroy.
        /// </summary>
        private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();
        
        protected override void Awake()
        {
            base.Awake();
            
            m_goldItemPrefab = m_goldPrefab;
            m_cashItemPrefab = m_cashPrefab;
            
            // Each template is deactivated and moved under the first canvas, so it stays out of
            // the items parents, whose children ClearChildren destroys and the refresh path
            // counts; clones are reactivated in CreateUIStoreItem.
            PreparePrefab(m_cardPrefab);
            PreparePrefab(m_cratePrefab);
            PreparePrefab(m_boostPrefab);
            PreparePrefab(m_goldPrefab);
            PreparePrefab(m_cashPrefab);
            PreparePrefab(m_offerItemPrefab);

            // Subscribe to events
            m_subscriptions.Add(EventRouter.Global.Subscribe(RefreshCards, F1EventCode.StoreItemsChanged));
            // Both store-item and card changes redraw only the card section; crates redraw on
            // NewSeriesReached, and offers on OffersChanged.
            m_subscriptions.Add(EventRouter.Global.Subscribe(RefreshCards, F1EventCode.CardsChanged));
            m_subscriptions.Add(EventRouter.Global.Subscribe(RefreshOffers, F1EventCode.OffersChanged));
            m_subscriptions.Add(EventRouter.Global.Subscribe(RefreshCrates, F1EventCode.NewSeriesReached));
            
            // Create store items when Store is ready
            if (ZalnoviaSingleton<StoreManager>.Get.IsReady)
            {
                CreateStoreItems();
            }
            else
            {
                // The flag is set before subscribing so that OnDestroy knows the OnReady handler
                // needs removing.
                m_didSubscribe = true;
                ZalnoviaSingleton<StoreManager>.Get.OnReady += CreateStoreItems;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (m_didSubscribe)
            {
                m_didSubscribe = false;

                // Removes the handler only while a manager still exists, so teardown does not
                // depend on the manager outliving this screen.
                if (ZalnoviaSingleton<StoreManager>.Exists)
                {
                    ZalnoviaSingleton<StoreManager>.Get.OnReady -= CreateStoreItems;
                }
            }

            m_subscriptions.ForEach(subscription => subscription.Dispose());
            m_subscriptions.Clear();
        }

        private void PreparePrefab(Component prefab)
        {
            prefab.gameObject.SetActive(false);
            // Assumes the base class exposes at least one canvas.
            prefab.transform.SetParent(Canvases[0].transform);
        }

        protected override void OnDataReceived(Data data)
        {
            base.OnDataReceived(data);
            // Scrolls to the requested section each time data arrives.
            GoToSection(data.Section);
        }

        public override void OnWillTransitionIn()
        {
            base.OnWillTransitionIn();
            // Lets the static Show scroll an already-open store through the ShowStoreSection
            // event.
            SubscribeToEvent(OnGoToSectionEvent, F1EventCode.ShowStoreSection);
            
            /* HACK: refresh layout */
            m_mainContentArea.gameObject.SetActive(false);
            // Turning the content area off and back on makes its layout components recalculate
            // before the screen appears.
            m_mainContentArea.gameObject.SetActive(true);
        }

        public override void OnHasTransitionedIn()
        {
            base.OnHasTransitionedIn();

            if(ZalnoviaSingleton<StoreManager>.Exists)
            {
                // UpdateViewedCards runs only when the manager reports cards not yet viewed.
                if (ZalnoviaSingleton<StoreManager>.Get.HasNewCardsInStore())
                {
                    ZalnoviaSingleton<StoreManager>.Get.UpdateViewedCards();
                }
            }
        }

        public override void OnWillTransitionOut()
        {
            base.OnWillTransitionOut();
            
            // Zeroing velocity stops inertial scrolling from carrying on after the screen leaves.
            m_mainScrollRect.velocity = Vector3.zero;
        }

        /// <summary>
        /// Builds every section, then sizes the content. Because ToggleSection hides empty
        /// sections, only non-empty ones add height; e.g. extra 100 + cards 400 + crates 300, with
        /// the rest empty, gives 800. The refresh methods never recompute this height.
        /// </summary>
        private void CreateStoreItems()
        {
            Debug.Log("Create Store Items...");
            ShowCards(ZalnoviaSingleton<StoreManager>.Get.Cards, false);
            ShowSpecialOffers(ZalnoviaSingleton<StoreManager>.Get.GetCurrentOffers(), false);
            ShowCrates(ZalnoviaSingleton<StoreManager>.Get.Crates, false);
            ShowBoosts(ZalnoviaSingleton<StoreManager>.Get.GetStoreBoosts(), false);
            ShowSoftCurrency(false);
            ShowPremiumCurrency(false);

            // The card countdown runs toward the manager's card refresh time.
            m_cardsCountdown.TargetDate = ZalnoviaSingleton<StoreManager>.Get.CardsRefreshTime;
            
            float height = m_contentAreaExtraHeight;
            height += GetSectionHeight(m_cardsSection);
            height += GetSectionHeight(m_offerSection);
            height += GetSectionHeight(m_cratesSection);
            height += GetSectionHeight(m_boostsSection);
            height += GetSectionHeight(m_goldSection);
            height += GetSectionHeight(m_cashSection);
            
            m_mainContentArea.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        private void RefreshCards()
        {
            ShowCards(ZalnoviaSingleton<StoreManager>.Get.Cards, true);
        }

        private void RefreshCrates()
        {
            ShowCrates(ZalnoviaSingleton<StoreManager>.Get.Crates, true);
        }
        
        public void RefreshOffers()
        {
            // Offer prices are refreshed before the offers are read, so the rebuilt items use the
            // new prices.
            ZalnoviaSingleton<StoreManager>.Get.RefreshOfferIAPPrices();
            ShowSpecialOffers(ZalnoviaSingleton<StoreManager>.Get.GetCurrentOffers(), true);
            // Rebuilds the offer section's layout in the same frame, so its rect matches the
            // updated items at once.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_offerSection);
        }

        private float GetSectionHeight(RectTransform section)
        {
            // activeInHierarchy is also false when any parent is inactive, so if this runs while
            // the screen object is inactive, every section adds 0.
            return section.gameObject.activeInHierarchy ? section.rect.height : 0f;
        }

        private void OnGoToSectionEvent(object eventName, object payload)
        {
            // The payload must be an EStoreSection; any other boxed type makes the cast throw
            // InvalidCastException.
            GoToSection((EStoreSection)payload);
        }
        
        public void GoToSection(EStoreSection section)
        {
            LayoutGroup layout = m_mainContentArea.GetComponent<LayoutGroup>();

            // NONE or any unmatched section leaves posY at 0, so the view goes to the top apart
            // from padding.
            float posY = 0f;
            switch (section)
            {
                case EStoreSection.Cards:
                    posY = m_cardsSection.transform.localPosition.y;
                    break;

                case EStoreSection.SpecialOffer:
                    posY = m_offerSection.transform.localPosition.y;
                    break;
                    
                case EStoreSection.Crates:
                    posY = m_cratesSection.transform.localPosition.y;
                    break;

                case EStoreSection.Boosts:
                    posY = m_boostsSection.transform.localPosition.y;
                    break;

                case EStoreSection.SoftCurrency:
                    posY = m_goldSection.transform.localPosition.y;
                    break;

                case EStoreSection.PremiumCurrency:
                    posY = m_cashSection.transform.localPosition.y;
                    break;
            }

            if (layout != null)
            {
                // Adds the layout's top padding to the section's y. For example, a section at
                // local y -620 with 20 top padding gives posY -600 and an anchored y of 600.
                posY += layout.padding.top;
            }

            // Velocity is cleared first so inertia does not move the content away from the new
            // position.
            m_mainScrollRect.velocity       = Vector3.zero;
            m_mainContentArea.anchoredPosition = new Vector2(0, -posY);
        }

        /// <summary>
        /// Wired only to items cloned from m_cardPrefab, a UIStoreItemCard, so the cast matches.
        /// </summary>
        private void ClickPurchaseCard(StoreItem item, UIStoreItem uiItem)
        {
            (uiItem as UIStoreItemCard).ShowCardPopup();
        }

        private void ClickPurchaseBoost(StoreItem item, UIStoreItem uiItem)
        {
            // Opens the boost purchase popup for this item's id instead of buying directly.
            ZalnoviaScreenManager.OpenPopup(PopupNames.BuyBoostPopup, new UIBuyBoostPopup.Data(null, item.Id, true));
        }

        /// <summary>
        /// Crate has no price, let's show the crate details
        /// </summary>
        private void ClickPurchaseCrate(StoreItem item, UIStoreItem uiItem)
        {
            ZalnoviaScreenManager.OpenPopup(PopupNames.CrateInfoPopup, new UICrateInfoPopup.Data(item));
        }
        
        private void ClickPurchaseSoftCurrency(StoreItem item, UIStoreItem uiItem)
        {
            // The success callback plays the soft-currency purchase sound through the global
            // router.
            ZalnoviaSingleton<StoreManager>.Get.PurchaseItem(item, true, () => 
            {
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.Currency_Soft_Purchased);
            }, null);
        }

        private void ClickPurchasePremiumCurrency(StoreItem item, UIStoreItem uiItem)
        {
            // Same as the soft path, but with the hard-currency purchase sound.
            ZalnoviaSingleton<StoreManager>.Get.PurchaseItem(item, true, () =>
                {
                    EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.Currency_Hard_Purchased);
                }, null);
        }

        private void ShowSpecialOffers(List<StoreOfferItem> offers, bool isRefresh)
        {
            ShowStoreOfferItems(offers, m_offerItemPrefab, m_offerSection.gameObject, m_offerItemsParent, isRefresh);
        }
        
        private void ShowCards(List<StoreItem> items, bool isRefresh)
        {
            // OrderBy is a stable sort, so cards of equal rarity keep the manager's order; a
            // steady order matters because refresh matches views to items by index.
            var cards = items.OrderBy(item => item.CardRarity).ToList();
            ShowStoreItems(cards, m_cardPrefab, m_cardsSection.gameObject, m_cardItemsParent, ClickPurchaseCard, isRefresh);
        }
        
        private void ShowCrates(List<StoreItem> items, bool isRefresh)
        {
            // Crates are shown cheapest first.
            var crates = items.OrderBy(item => item.Price).ToList();
            ShowStoreItems(crates, m_cratePrefab, m_cratesSection.gameObject, m_crateItemsParent, ClickPurchaseCrate, isRefresh);
        }
        
        private void ShowBoosts(List<StoreItem> items, bool isRefresh)
        {
            // Boosts are grouped by their display icon value.
            var boosts = items.OrderBy(item => item.DisplayIcon).ToList();
            ShowStoreItems(boosts, m_boostPrefab, m_boostsSection.gameObject, m_boostItemsParent, ClickPurchaseBoost, isRefresh);
        }
        
        private void ShowSoftCurrency(bool isRefresh)
        {
            ShowSoftCurrency(m_goldSection.gameObject, m_goldItemsParent, ClickPurchaseSoftCurrency, isRefresh);
        }
        
        private void ShowPremiumCurrency(bool isRefresh)
        {
            ShowPremiumCurrency(m_cashSection.gameObject, m_cashItemsParent, ClickPurchasePremiumCurrency, isRefresh);
        }

        /// <summary>
        /// Public and static so other screens can show the gold packs under their own section and
        /// parent, using the prefab captured in Awake.
        /// </summary>
        public static void ShowSoftCurrency(GameObject section, Transform parent, System.Action<StoreItem, UIStoreItem> callback, bool isRefresh)
        {
            var softCurrency = ZalnoviaSingleton<StoreManager>.Get.SoftCurrency.OrderBy(item => item.Price).ToList();
            ShowStoreItems(softCurrency, m_goldItemPrefab, section, parent, callback, isRefresh);
        }
        
        public static void ShowPremiumCurrency(GameObject section, Transform parent, System.Action<StoreItem, UIStoreItem> callback, bool isRefresh)
        {
            var hardCurrency = ZalnoviaSingleton<StoreManager>.Get.PremiumCurrency.OrderBy(item => item.Price).ToList();
            ShowStoreItems(hardCurrency, m_cashItemPrefab, section, parent, callback, isRefresh);
        }
        
        /// <summary>
        /// Refresh updates existing views in place only when the count is unchanged; e.g. 4 views
        /// and 4 items means SetItem on each, while 3 views and 4 items means a full rebuild. An
        /// in-place update changes neither the callbacks nor the section's visibility. section must
        /// be non-null, since the error messages read its name.
        /// </summary>
        public static void ShowStoreItems(List<StoreItem> items, UIStoreItem prefab, GameObject section, Transform parent, System.Action<StoreItem, UIStoreItem> callback = null, bool isRefresh = false)
        {
            if (items == null)
            {
                Debug.LogError("Trying to show store items for NULL items. Section=" + section.name);
                return;
            }

            if (parent == null)
            {
                Debug.LogError("Trying to show store items for NULL parent. Section=" + section.name);
                return;
            }

            if (isRefresh)
            {
                // By default this returns only active components in hierarchy order, which matches
                // creation order, so existing[i] pairs with items[i].
                UIStoreItem[] existing = parent.GetComponentsInChildren<UIStoreItem>();
                if (existing.Length == items.Count)
                {
                    for (int index = 0; index < items.Count; index++)
                    {
                        existing[index].SetItem(items[index]);
                    }
                }
                else
                {
                    // A count mismatch falls through to the full rebuild below.
                    isRefresh = false;
                }
            }
        
            if (!isRefresh)
            {
                // Clears old views before cloning, so repeated builds do not pile up items.
                ClearChildren(parent);
                // Hides the section when the list is empty and shows it otherwise.
                ToggleSection(items, section);

                for (int index = 0; index < items.Count; index++)
                {
                    CreateUIStoreItem(index, items[index], prefab, parent, callback);
                }
            }
        }
        
        /// <summary>
        /// Offer views are given only their index, so on refresh the list serves just to compare
        /// counts and to re-set indices.
        /// </summary>
        public static void ShowStoreOfferItems(List<StoreOfferItem> items, UIStoreOfferItem prefab, GameObject section, Transform parent, bool isRefresh = false)
        {
            if (items == null)
            {
                Debug.LogError("Trying to show store items for NULL items. Section=" + section.name);
                return;
            }

            if (parent == null)
            {
                Debug.LogError("Trying to show store items for NULL parent. Section=" + section.name);
                return;
            }

            if (isRefresh)
            {
                UIStoreOfferItem[] existing = parent.GetComponentsInChildren<UIStoreOfferItem>();
                if (existing.Length == items.Count)
                {
                    for (int index = 0; index < items.Count; index++)
                    {
                        existing[index].SetIndex(index);
                    }
                }
                else
                {
                    isRefresh = false;
                }
            }
        
            if (!isRefresh)
            {
                ClearChildren(parent);
                ToggleSection(items, section);

                for (int index = 0; index < items.Count; index++)
                {
                    // Picks the offer overload, which sets the view's index rather than passing it
                    // the item.
                    CreateUIStoreItem(index, items[index], prefab, parent);
                }
            }
        }

        static UIStoreItem CreateUIStoreItem(int index, StoreItem storeItem, UIStoreItem prefab, Transform parent, System.Action<StoreItem, UIStoreItem> callback = null)
        {
            UIStoreItem uiItem = Instantiate(prefab, parent);
            // Gives each clone a readable name, e.g. parent "Cards" and index 2 give "Cards - Item
            // 2".
            uiItem.gameObject.name = $"{parent.gameObject.name} - Item {index}";
            // Clones are activated here because the template was deactivated in PreparePrefab.
            uiItem.gameObject.SetActive(true);
            uiItem.SetItem(storeItem);
            // Adding a null delegate leaves the event unchanged, so omitting the callback is
            // harmless.
            uiItem.OnClickPurchase += callback;
            return uiItem;
        }
        
        static UIStoreOfferItem CreateUIStoreItem(int index, StoreOfferItem storeItem, UIStoreOfferItem prefab, Transform parent)
        {
            // Clones the offer template under the parent, named and activated the same way as
            // store items.
            UIStoreOfferItem uiItem = Instantiate(prefab, parent);
            uiItem.gameObject.name = $"{parent.gameObject.name} - Item {index}";
            uiItem.gameObject.SetActive(true);
            uiItem.SetIndex(index);
            return uiItem;
        }

        static void ClearChildren(Transform parent)
        {
            while (parent.childCount > 0)
            {
                // DestroyImmediate removes the child at once, so childCount drops each pass; a
                // deferred Destroy would never end the loop.
                DestroyImmediate(parent.GetChild(0).gameObject);
            }
        }
        
        static void ToggleSection(System.Collections.IList items, GameObject section)
        {
            // The non-generic IList lets both StoreItem and StoreOfferItem lists share this check.
            section.SetActive(items.Count > 0);
        }
        
        public static void Show(EStoreSection section)
        {
            // If the store is already showing, the section is routed to OnGoToSectionEvent;
            // otherwise the screen opens and scrolls in OnDataReceived.
            if (Game.ScreenManager.CurrentScreen.ScreenName == ScreenNames.StoreScreen)
            {
                EventRouter.Global.RouteEvent(F1EventCode.ShowStoreSection, section);
            }
            else
            {
                ZalnoviaScreenManager.GoToScreen(ScreenNames.StoreScreen, new Data(section));  
            }
        }
    }
}
