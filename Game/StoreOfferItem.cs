/*
 * Extends StoreItem with time-limited offer data: a start and end time, claim limits, display text
 * and a list of bundled rewards. Offers are mostly built from an offer receipt read through
 * ResponseHelper. The receipt gives the id, the claim count and the trigger date, and its nested
 * offer dictionary gives prices, limits and presentation. A second constructor builds one of two
 * fixed offers from hard-coded values. Because of the private setters, only the constructors and
 * SetSeen set the offer-specific properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreOfferItem : StoreItem
{	
	public StoreOfferItem(Dictionary<string, object> entry) : base(entry) {
	}

	public StoreOfferItem(ResponseHelper helper) {
		
		// If the receipt has no offer dictionary, every field keeps its default value.
		if (!helper.ContainsKey("offer")) {
			return;
		}
		
		IDictionary<string, object> offer = helper.GetDictionary("offer");
		Type = EStoreItemServerEnum.Offer;

		Id = helper.GetString("offerId", string.Empty);
		NumberPurchased = helper.GetInt("numTimesClaimed", 0);
		OfferStart = helper.GetDateTime("triggeredDate");
		
		ResponseHelper offerHelper = new ResponseHelper(offer);

		// MaxAmount minus numTimesClaimed becomes Amount further down. Example: 3 claims allowed
		// with 1 already used gives Amount 2.
		MaxAmount = offerHelper.GetInt("maxClaims", 0);
		int offerDuration = offerHelper.GetInt("duration", 0);
		// The offer ends duration minutes after its trigger date. Example: a duration of 90 with a
		// start at 10:00 ends at 11:30.
		OfferEnd = OfferStart.AddMinutes(offerDuration);

		SoftCurrencyPrice = offerHelper.GetInt("softCurrency1Cost", 0);
		HardCurrencyPrice = offerHelper.GetInt("hardCurrency1Cost", 0);

		MaxAmount = offerHelper.GetInt("maxClaims", 0);
		IAPId = offerHelper.GetString("iap", string.Empty);
		DisplayName = Game.Localise(offerHelper.GetString("name", string.Empty));
		
		Description = Game.Localise(offerHelper.GetString("description", string.Empty));
		BadgeText = Game.Localise(offerHelper.GetString("badgeText", string.Empty));
		OfferDetails = Game.Localise(offerHelper.GetString("offerDetails", string.Empty));

		BackgroundImage = offerHelper.GetString("backgroundImage", string.Empty);
		Priority = offerHelper.GetInt("priority", 0);
		DisplayedRewardIndex = offerHelper.GetInt("primaryRewardIndex", 0);
		NonDiscountedPrice = offerHelper.GetInt("nonDiscountedCost", 0);
		IsKilled = offerHelper.GetBool("isKilled", false);
		
		//offers claimable until max reached (not one time only)
		Amount = MaxAmount-NumberPurchased;
			
		// Any start later than 30 seconds before server time counts as new, including starts in
		// the future. SetSeen clears the flag.
		IsNew = OfferStart > Game.ServerTime.AddSeconds(-30);	//if recieved within 30 seconds of the server time
		Contents = new List<StoreBundledItemDetails>();
		// Each reward type is cast straight from its integer. Without a rewards key, Contents
		// stays empty.
		if(offerHelper.ContainsKey("rewards")) {
			List<IDictionary<string, object>> items = offerHelper.GetList<IDictionary<string, object>>("rewards");
			for(int i = 0; i < items.Count; i++) {
				ResponseHelper contentHelper = new ResponseHelper(items[i]);
				StoreBundledItemDetails details = new StoreBundledItemDetails();
				details.Type = (RewardData.Type)contentHelper.GetInt("type");
				details.Amount = contentHelper.GetInt("amount");
				details.ID = contentHelper.GetString("itemGUID", string.Empty);
				details.DisplayIcon = contentHelper.GetString("displayIcon", string.Empty);
				Contents.Add(details);
			}	
		}
	}
	
	/// <summary>
	/// Builds one of two fixed offers, each with a single claim and the same IAP id. Passing true
	/// gives a hard-currency price of 100 with one soft-currency reward. Passing false gives a
	/// real-money price with two rewards. Both time windows are set around local DateTime.Now, not
	/// server time.
	/// </summary>
	public StoreOfferItem(bool isDiscountedOffer) {
		Amount = 1;
		MaxAmount = 1;
		NumberPurchased = 0;
		FormattedPrice = string.Empty;
		DisplayIcon = string.Empty;
		SoftCurrencyPrice = 0;
		HardCurrencyPrice = 0;
		RealMoneyPrice = 0;
		ItemId = string.Empty;
		IAPId = "com.zenvalia.formularacing.iaptest";
		Type = EStoreItemServerEnum.Offer;
		Contents = new List<StoreBundledItemDetails>();
		
		if(!isDiscountedOffer) {
			Id = "SeriesOffer";
			DisplayName = "Series Offer";
			RealMoneyPrice = 1.99f;
			FormattedPrice = "£1.99";
			BadgeText = "CHEAP STUFF";
			BackgroundImage = "Blue";

			StoreBundledItemDetails softCurrencyDetails = new StoreBundledItemDetails();
			softCurrencyDetails.Type = RewardData.Type.SoftCurrency;
			softCurrencyDetails.Amount = 10;
			softCurrencyDetails.ID = string.Empty;
			softCurrencyDetails.DisplayIcon = "SoftCurrency";
			Contents.Add(softCurrencyDetails);
			
			StoreBundledItemDetails hardCurrencyDetails = new StoreBundledItemDetails();
			hardCurrencyDetails = new StoreBundledItemDetails();
			hardCurrencyDetails.Type = RewardData.Type.HardCurrency;
			hardCurrencyDetails.Amount = 5;
			hardCurrencyDetails.ID = string.Empty;
			hardCurrencyDetails.DisplayIcon = "HardCurrency";
			Contents.Add(hardCurrencyDetails);
			
			OfferEnd = DateTime.Now.AddDays(1);
			OfferStart = DateTime.Now.AddDays(-1);
		} else {
			Id = "ThreeStake";
			DisplayName = "Three Stake";
			HardCurrencyPrice = 100;
			BadgeText = "CHEAP RACES";
			BackgroundImage = "Yellow";
			
			StoreBundledItemDetails softCurrencyDetails = new StoreBundledItemDetails();
			softCurrencyDetails = new StoreBundledItemDetails();
			softCurrencyDetails.Type = RewardData.Type.SoftCurrency;
			softCurrencyDetails.Amount = 32000;
			softCurrencyDetails.ID = string.Empty;
			softCurrencyDetails.DisplayIcon = "SoftCurrency";
			Contents.Add(softCurrencyDetails);
			
			OfferEnd = DateTime.Now.AddHours(12);
			OfferStart = DateTime.Now.AddHours(-12);
		}
	}
	
	public DateTime OfferEnd { get; private set; }
	public DateTime OfferStart { get; private set; }
	public string BadgeText { get; private set; }
	public string BackgroundImage { get; private set; }
	public int DisplayedRewardIndex { get; private set; }
	public string Description { get; private set; }
	public string OfferDetails { get; private set; }
	public List<StoreBundledItemDetails> Contents { get; private set; }
	public int NonDiscountedPrice { get; private set; }
	public int Priority { get; private set; }
	public bool IsKilled { get; private set; }
	public bool IsNew { get; private set; }
	/// <summary>
	/// Clearing IsNew makes GetNewestOfferID skip this offer.
	/// </summary>
	public void SetSeen() {
		IsNew = false;
	}
}

/// <summary>
/// Describes one reward inside an offer bundle: its reward type, the amount, and the item id and
/// icon to show.
/// </summary>
public class StoreBundledItemDetails
{
	public string ID;
	public RewardData.Type Type;
	public int Amount;
	public string DisplayIcon;
}
