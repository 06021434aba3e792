/*
 * Loads store entries from the backend, sorts them into category lists and merges in platform IAP
 * prices before marking itself ready. Becoming ready needs two things in either order: the server
 * response (StoreItemsReceived) and the platform setup signal (OnStoreSetup). Whichever comes last
 * leads to SetupItemsFromPlatform, called directly or from Update, which raises OnReady on its
 * first run and sets IsReady. After that, Update asks for items again once the server's refresh
 * time has passed, spacing the requests with a growing delay. Purchases wait a short coroutine
 * delay before the backend call, and the callbacks close the loading popup and raise events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;
using System.Linq.Expressions;

public class StoreManager : ZalnoviaSingleton<StoreManager>
{
	/// <summary>
	/// These hold the highest price-per-unit pack of each currency, which is the zero-discount
	/// baseline for StoreItem.CurrencyPercentageDiscount. They are static and are not cleared
	/// between refreshes.
	/// </summary>
	public static StoreItem kReferenceSoftCurrencyItem;
	public static StoreItem kReferencePremiumCurrencyItem;
	public System.Action OnReady;

	bool m_didPlatformStoreFinishSetup = false;
	bool m_didGetItemsFromServer = false;
	bool m_isGettingItemsFromServer = false;
	/// <summary>
	/// Update adds frame time to this counter until it reaches m_nextSyncDelay. InitialiseStore
	/// multiplies the delay by 1.5 on each call, giving waits of 1.5, 2.25, 3.375 seconds and so
	/// on, and nothing in this class lowers it.
	/// </summary>
	float m_timeToNextServerSync = 0f;
	float m_nextSyncDelay = 1f;
	List<StoreItem> m_allItems;
	/// <summary>
	/// This is non-null only from the start of a purchase coroutine until its backend call is
	/// issued, and it blocks overlapping purchases during that window.
	/// </summary>
	Coroutine m_purchaseCoroutine = null;

	public List<StoreItem> Cards { get; protected set; }
	public List<StoreOfferItem> Offers { get; protected set; }
	public List<StoreItem> Crates { get; protected set; }
	public List<StoreItem> Boosts { get; protected set; }
	public List<StoreItem> SoftCurrency { get; protected set; }
	public List<StoreItem> PremiumCurrency { get; protected set; }

	public bool IsReady { get; protected set; }
	public DateTime CardsRefreshTime { get; protected set;}
	public TimeSpan TimeUntilRefresh{
		get { 
			return CardsRefreshTime - Game.ServerTime;
		}
	}

	/// <summary>
	/// The lists are created before anything can fill them. If the platform store is already set
	/// up, or the local user isn't authenticated, platform setup counts as done at once; otherwise
	/// it waits for the StoreSetup event.
	/// </summary>
	void OnEnable()
	{
		IsReady = false;
		
		m_allItems = new List<StoreItem>();
		Cards = new List<StoreItem>();
		Offers = new List<StoreOfferItem>();
		Crates = new List<StoreItem>();
		Boosts = new List<StoreItem>();
		SoftCurrency = new List<StoreItem>();
		PremiumCurrency = new List<StoreItem>();

		if(ZalnoviaSingleton<ZalnoviaStore>.Get.IsStoreSetup || !UnityEngine.Social.localUser.authenticated)
		{
			OnStoreSetup();
		}
		else
		{
			// Removing the handler before adding it keeps a single subscription when OnEnable runs
			// more than once.
			ZalnoviaSingleton<ZalnoviaStore>.Get.StoreSetup -= OnStoreSetup;
			ZalnoviaSingleton<ZalnoviaStore>.Get.StoreSetup += OnStoreSetup;
		}
	}
	
	void Update()
	{
		if(IsReady) {
			if(ZalnoviaSingleton<Game>.Exists) {
				// Time counts toward the next sync only after the server-supplied refresh time has
				// passed.
				if(CardsRefreshTime <= Game.ServerTime) {
					if(m_timeToNextServerSync >= m_nextSyncDelay) {
						InitialiseStore();
					} else {
						m_timeToNextServerSync += Time.deltaTime;
					}
				}
			}
		} else {
			// This handles a server response that arrived before platform setup finished, since
			// StoreItemsReceived only finishes setup itself when the platform store is already set
			// up.
			if(m_didGetItemsFromServer && m_didPlatformStoreFinishSetup) {
				SetupItemsFromPlatform();
			}	
		}
	}

	void OnStoreSetup()
	{
		m_didPlatformStoreFinishSetup = true;
	}

	void OnDestroy()
	{
		BackendAPI.UnsubscribeEvents();
	}
	
	/// <summary>
	/// The call is ignored while a request is in flight. StoreItemsReceived clears the flag when
	/// the response arrives.
	/// </summary>
	public void InitialiseStore() {
		if(m_isGettingItemsFromServer == true) {
			return;
		}
		
		m_nextSyncDelay *= 1.5f;
		m_timeToNextServerSync = 0;
		m_isGettingItemsFromServer = true;
		BackendAPI.SubscribeEvents();
		BackendAPI.InitialiseStore(StoreItemsReceived);
	}

	public void CheckIfStoreContentExpired() {
		// No request is made while CardsRefreshTime still holds DateTime.MinValue, its default
		// before any response sets it.
		if(ZalnoviaSingleton<StoreManager>.Get.CardsRefreshTime != DateTime.MinValue && ZalnoviaSingleton<StoreManager>.Get.CardsRefreshTime <= Game.ServerTime) {
			BackendAPI.GetLatestStoreContent((IDictionary<string, object> response) => { StoreItemsReceived(response); });
		}
	}
	
	/// <summary>
	/// The offer list is replaced only when the response carries offerReceipts. Receipts without an
	/// offer entry are dropped, and OffersChanged is raised after the rebuild.
	/// </summary>
	public void UpdateOffersFromServer(ResponseHelper response) {
		if (response.ContainsKey("offerReceipts")) {
			List<IDictionary<string, object>> offerReceiptList =  response.GetList<IDictionary<string, object>>("offerReceipts");
			Offers.Clear();
			for (int i = 0; i < offerReceiptList.Count; i++) {
				ResponseHelper offerReceiptHelper = new ResponseHelper(offerReceiptList[i]);
				string offerId = offerReceiptHelper.GetString("offerId", string.Empty);
				
				if (offerReceiptHelper.ContainsKey("offer")) {
					Offers.Add(new StoreOfferItem(offerReceiptHelper));
				}
			}
	
			EventRouter.Global.RouteEvent(F1EventCode.OffersChanged);
		}
	}
	
	/// <summary>
	/// Category lists and m_allItems are rebuilt from each response, so lookups by id or IAP id
	/// return the latest copy after a refresh.
	/// </summary>
	public void StoreItemsReceived(IDictionary<string, object> response) {
		ResponseHelper responseHelper = new ResponseHelper(response);
		IList<System.Object> entries = responseHelper.GetList<System.Object>("entries");
		CardsRefreshTime = TimeUtils.ParseJavaScriptISODateTimeString(responseHelper.GetString("refreshTime", string.Empty));

		SoftCurrency.Clear();
		PremiumCurrency.Clear();
		Boosts.Clear();
		Cards.Clear();
		Crates.Clear();
		m_allItems.Clear();

		// A missing entries list leaves every category empty.
		if(entries != null) {
			foreach(System.Object entry in entries) {
				var castEntry = entry as Dictionary<string, object>;
				StoreItem item = new StoreItem(castEntry);
				m_allItems.Add(item);

				// Offer-type entries reach m_allItems only. The Offers list is filled by
				// UpdateOffersFromServer instead.
				switch(item.Type) {
					case EStoreItemServerEnum.SoftCurrency: SoftCurrency.Add(item);break;
					case EStoreItemServerEnum.HardCurrency: PremiumCurrency.Add(item); break;
					case EStoreItemServerEnum.Boost: Boosts.Add(item); break;
					case EStoreItemServerEnum.Driver: Cards.Add(item); break;
					case EStoreItemServerEnum.CarPart: Cards.Add(item); break;
					case EStoreItemServerEnum.Crate: Crates.Add(item); break;
				}
			}
		}

		// The first response raises no StoreItemsChanged event; readiness is announced through
		// OnReady instead.
		if(m_didGetItemsFromServer == true) {
			//Not the first time we recive store items.
			EventRouter.Global.RouteEvent(F1EventCode.StoreItemsChanged);
		}
		
		m_didGetItemsFromServer = true;
		m_isGettingItemsFromServer = false;
		
		//ensure that we only do this after we have done the setup for IAP from platform.
		if(ZalnoviaSingleton<ZalnoviaStore>.Get.IsStoreSetup) {
			SetupItemsFromPlatform();
		}
	}

	/// <summary>
	/// Returns the first card item whose ItemId matches, or null.
	/// </summary>
	public StoreItem GetStoreItemForCard(string cardId) {
		foreach (StoreItem item in Cards) {
			if (item.ItemId == cardId) {
				return item;
			}
		}
		return null;
	}

	public List<StoreItem> GetStoreBoosts() {
		Dictionary<string,bool> foundBoostIds = new Dictionary<string, bool>();
		List<StoreItem> boosts = new List<StoreItem>();
		//only get one per boost type
		foreach(StoreItem item in Boosts) {
			// Keeps the first entry seen for each ItemId, in Boosts order.
			if (!foundBoostIds.ContainsKey(item.ItemId)) {
				foundBoostIds.Add(item.ItemId, true);
				boosts.Add(item);
			}
		}
		return boosts;
	}

	/// <summary>
	/// Returns a three-slot array filled in Boosts order. Slots without a match stay null.
	/// </summary>
	public StoreItem[] GetBoostStoreItems(string boostId) {
		StoreItem[] foundBoosts = new StoreItem[3];
		int boostCount = 0;
		foreach(StoreItem item in Boosts) {
			if (item.ItemId == boostId) {
				foundBoosts[boostCount++] = item;
			}
		}
		return foundBoosts;
	}
	
	public List<StoreOfferItem> GetCurrentOffers() {
		// An offer is current when server time lies strictly inside its window, it still has
		// claims left and it isn't killed. Results are sorted by ascending Priority.
		return Offers.FindAll(x => x.OfferStart < Game.ServerTime	&& x.OfferEnd > Game.ServerTime && x.NumberPurchased < x.MaxAmount && !x.IsKilled).OrderBy(item => item.Priority).ToList();
	}
	
	public string GetNewestOfferID() {
		// Returns the first offer still flagged as new, in list order, or null if there is none.
		for (int i = 0; i < Offers.Count; i++) {
			if(Offers[i].IsNew) {
				return Offers[i].Id;
			}
		}
		
		return null;
	}

	public bool HasNewCardsInStore()
	{
		if (!ZalnoviaSaveManager<Save>.HasInstance || ZalnoviaSaveManager<Save>.Current == null)
		{
			Debug.LogWarning("Trying to check new cards in store without a Save instance?");
			return false;
		}

		if (Cards == null)
		{
			return false;
		}

		List<string> lastViewedCards = ZalnoviaSaveManager<Save>.Current.m_lastViewedStoreCards;
		
		// A null saved list means the store cards were never viewed, so everything counts as new.
		if (lastViewedCards == null)
		{
			return true;
		}

		bool foundNewItem = false;

		foreach (StoreItem item in Cards)
		{
			// Returns true as soon as one card's ItemId is missing from the saved list.
			if (item != null && lastViewedCards.IndexOf(item.ItemId) == -1)
			{
				foundNewItem = true;
				break;
			}
		}

		return foundNewItem;
	}

	/// <summary>
	/// Overwrites the saved list with the current cards' ItemIds and saves it, so
	/// HasNewCardsInStore returns false until the card list changes.
	/// </summary>
	public void UpdateViewedCards()
	{
		List<string> updatedCards = new List<string>(Cards.Count);

		foreach (StoreItem item in Cards)
		{
			updatedCards.Add(item.ItemId);
		}

		ZalnoviaSaveManager<Save>.Current.m_lastViewedStoreCards = updatedCards;
		SaveManager.Save();

		EventRouter.Global.RouteEvent(F1EventCode.CardsNotificationsChange);
	}

	//return the boost card from the store item 
	public string GotBoostItemIdFromStoreItemId(string storeItemId) {
		foreach(StoreItem item in Boosts) {
			if (item.Id == storeItemId) {
				return item.ItemId;
			}
		}
		// Returns an empty string when no boost has that store Id.
		return string.Empty;
	}

	/// <summary>
	/// Updates the existing instance in place, so every list that holds it sees the change.
	/// Non-dictionary input is ignored, and an unknown id only logs a warning. Platform prices are
	/// applied again when the platform store is set up.
	/// </summary>
	public void UpdateStoreItemFromServer(object serverItem) {
		var dictionary = serverItem as Dictionary<string, object>;
		if(dictionary != null) {
			var serverItemGUID = (string)dictionary["id"];
			var sdkItem = GetItemByGuid(serverItemGUID);
			if(sdkItem != null) {
				sdkItem.Deserialise(dictionary);
				if(ZalnoviaSingleton<ZalnoviaStore>.Get.IsStoreSetup) {
					SetupItemsFromPlatform();
				}
				EventRouter.Global.RouteEvent(F1EventCode.StoreItemsChanged);
			} else {
				ZalnoviaCore.LogWarning("Trying to update a non-existant store item? " + serverItemGUID);
			}
		}
	}
	
	public StoreOfferItem GetOfferByIAPId(string iapId) {
		return Offers.FirstOrDefault(item => item.IAPId == iapId);
	}
	
	public StoreItem GetItemByIAPId(string iapId) {
		return m_allItems.FirstOrDefault(item => item.IAPId == iapId);
	}

	public StoreItem GetItemByGuid(string id)
	{
		return m_allItems.FirstOrDefault(item => item.Id == id);
	}
	
	/// <summary>
	/// Does nothing while another purchase sits in its delay. An affordable item shows the loading
	/// popup, logs the analytics start and starts DelayedPurchase. Otherwise the
	/// not-enough-currency popup opens only when requested, with the currency kind taken from
	/// IsPriceHardCurrency.
	/// </summary>
	public void PurchaseItem(StoreItem item, bool showNotEnoughCurrencyPopup, Action onSuccess = null, Action onFailure = null) {
		if(m_purchaseCoroutine != null) {
			return;
		}
		
		if(Game.SessionState.CanAfford(item)) {
			ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);
			ZalnoviaSingleton<AnalyticsCollector>.Get.StorePurchaseStart(item);
			m_purchaseCoroutine = StartCoroutine(DelayedPurchase(item, onSuccess, onFailure));
		} else if(showNotEnoughCurrencyPopup) {
			UINotEnoughCurrencyPopup.Data data = new UINotEnoughCurrencyPopup.Data(item.IsPriceHardCurrency);
			ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, data);
		}
	}
	
	IEnumerator DelayedPurchase(StoreItem item, Action onSuccess = null, Action onFailure = null) {
		yield return new WaitForSeconds(0.3f);
		
		BackendAPI.PurchaseStoreItem(item,
		                             () => OnItemPurchaseSuccess(item, onSuccess),
		                             () => OnItemPurchaseFailure(onFailure)
		                             );
		// Cleared straight after the backend call is issued rather than when it answers, so a new
		// purchase can start while the first is still pending.
		m_purchaseCoroutine = null;
	}

	void OnItemPurchaseSuccess(StoreItem item, Action callback) {
		// The purchase sound plays only for items without an IAP id.
		if(item.IsIAP == false) {
			EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, "Generic_Purchase");
		}

		ZalnoviaSingleton<AnalyticsCollector>.Get.StorePurchaseComplete();
		
		ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
		if (callback != null)
			callback();
	}
	
	void OnItemPurchaseFailure(Action callback) {
		ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
		if (callback != null)
			callback();
	}

	/// <summary>
	/// Follows the same flow as PurchaseItem, but for offers, through DelayedPurchaseOffer.
	/// </summary>
	public void PurchaseOffer(StoreOfferItem item, bool showNotEnoughCurrencyPopup, Action onSuccess = null, Action onFailure = null) {
		if (m_purchaseCoroutine != null) {
			return;
		}
		
		if (Game.SessionState.CanAfford(item)) {
			ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);
			ZalnoviaSingleton<AnalyticsCollector>.Get.StorePurchaseStart(item);
			m_purchaseCoroutine = StartCoroutine(DelayedPurchaseOffer(item, onSuccess, onFailure));
		} else if (showNotEnoughCurrencyPopup) {
			UINotEnoughCurrencyPopup.Data data = new UINotEnoughCurrencyPopup.Data(item.IsPriceHardCurrency);
			ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, data);
		}
	}
	
	IEnumerator DelayedPurchaseOffer(StoreOfferItem item, Action onSuccess = null, Action onFailure = null) {
		yield return new WaitForSeconds(0.3f);
		
		BackendAPI.PurchaseOfferItem(item,
		                             () => OnOfferPurchaseSuccess(item, onSuccess),
		                             () => OnOfferPurchaseFailure(onFailure)
		);
		m_purchaseCoroutine = null;
	}
	
	void OnOfferPurchaseSuccess(StoreOfferItem item, Action callback) {
		if (item.IsIAP == false) {
			EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, "Generic_Purchase");
		}

		ZalnoviaSingleton<AnalyticsCollector>.Get.StorePurchaseComplete();
		
		ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
		// Counts the claim locally, so GetCurrentOffers drops the offer once NumberPurchased
		// reaches MaxAmount without waiting for the server.
		item.NumberPurchased++;
		EventRouter.Global.RouteEvent(F1EventCode.OffersChanged);
		if (callback != null)
			callback();
	}
	
	void OnOfferPurchaseFailure(Action callback) {
		ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
		if (callback != null)
			callback();
	}
	
	/// <summary>
	/// Copies reference and formatted prices from the platform into each premium currency pack and
	/// offer, then recomputes the reference packs and tags. It reads the lists that
	/// StoreItemsReceived fills, so it needs a server response first.
	/// </summary>
	void SetupItemsFromPlatform() {
		foreach(StoreItem premiumCurrencyItem in PremiumCurrency) {
			string iapId = premiumCurrencyItem.IAPId;
			string referencePrice;
			ZalnoviaSingleton<IAPManager>.Get.GetIAPReferencePrice(iapId, out referencePrice);
			ZalnoviaSingleton<IAPManager>.Get.GetIAPFormattedPrice(iapId, out premiumCurrencyItem.FormattedPrice);
			// A null reference price leaves RealMoneyPrice unchanged. float.Parse uses the current
			// culture.
			if (referencePrice != null) {
				premiumCurrencyItem.RealMoneyPrice = float.Parse(referencePrice);
			}
		}

		RefreshOfferIAPPrices();
		CalculateCurrencyPrices();
		
		// OnReady runs only on a call that finds IsReady false. Later calls from refreshes skip
		// it.
		if(IsReady == false) {
			//We need this check to avoid calling this delegate multiple times?
			if (OnReady != null)
				OnReady();
		}
		
		IsReady = true;
	}

	public void RefreshOfferIAPPrices() {
		foreach(StoreOfferItem offerItem in Offers) {
			string iapId = offerItem.IAPId;
			// Offers without an IAP id keep their currency prices and are skipped.
			if(string.IsNullOrEmpty(iapId)) {
				continue;
			}
			
			string referencePrice;
			ZalnoviaSingleton<IAPManager>.Get.GetIAPReferencePrice(iapId, out referencePrice);
			ZalnoviaSingleton<IAPManager>.Get.GetIAPFormattedPrice(iapId, out offerItem.FormattedPrice);
			if (referencePrice != null) {
				offerItem.RealMoneyPrice = float.Parse(referencePrice);
			}
		}
	}

	/// <summary>
	/// The reference pack is the one with the highest price per unit, so its own discount is zero
	/// and better-value packs show a positive one. Example: with packs at 0.1 and 0.08 per unit,
	/// the 0.1 pack becomes the reference. The static references are compared rather than reset, so
	/// a pack from an earlier call stays until a current pack beats it.
	/// </summary>
	void CalculateCurrencyPrices() {
		//Get reference prices for currency
		foreach(StoreItem softCurrencyItem in SoftCurrency) {
			if(kReferenceSoftCurrencyItem == null || softCurrencyItem.PricePerUnit > kReferenceSoftCurrencyItem.PricePerUnit) {
				kReferenceSoftCurrencyItem = softCurrencyItem;
			}
		}
		
		StoreItem bestValueHardCurrencyPack = null;
		foreach(StoreItem premiumCurrencyItem in PremiumCurrency) {
			if(kReferencePremiumCurrencyItem == null || premiumCurrencyItem.PricePerUnit > kReferencePremiumCurrencyItem.PricePerUnit) {
				kReferencePremiumCurrencyItem = premiumCurrencyItem;
			}
			
			// The pack with the lowest price per unit gets the best-value tag. Neither tag is
			// cleared here.
			if(bestValueHardCurrencyPack == null || premiumCurrencyItem.PricePerUnit < bestValueHardCurrencyPack.PricePerUnit) {
				bestValueHardCurrencyPack = premiumCurrencyItem;
			}
			
			// The pack with this one fixed IAP id is tagged most popular.
			if(premiumCurrencyItem.IAPId == "formula1_cashpack5") {
				premiumCurrencyItem.IsMostPopular = true;
			}
		}
		if (bestValueHardCurrencyPack != null) {
			bestValueHardCurrencyPack.IsBestValue = true;
		}
	}
}
