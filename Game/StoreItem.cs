/*
 * Holds one store entry read from a server dictionary and works out what the store screens and
 * purchase code need from its fields: the price and its currency, the stock left, the price per
 * unit, a percentage discount measured against a reference currency pack, and display tags. Price
 * checks hard currency first, then soft currency, then real money. AnalyticPriceName checks soft
 * currency before hard. The discount and card lookups read static state from StoreManager and the
 * card manager, so those must be filled first. Deserialise can run again on an existing instance
 * to update it in place.
 */
using System.Collections.Generic;
using UnityEngine;

//NOTE: is a class becasue we want it to be passed by reference
[System.Serializable]
public class StoreItem
{	
	public string Id;
	public string DisplayName;
	public string DisplayIcon;
	public EStoreItemServerEnum Type;
	public int SoftCurrencyPrice;
	public int HardCurrencyPrice;
	public float RealMoneyPrice;
	public string IAPId;
	public string ItemId;
	public int Amount;
	public int MaxAmount;
	public int NumberPurchased;
	public string FormattedPrice;
	

	public StoreItem(Dictionary<string, object> entry) {
		Deserialise(entry);
	}

	public StoreItem() {
	}

	public bool IsBoost { get { return Type == EStoreItemServerEnum.Boost; } }
	public bool IsCrate { get { return Type == EStoreItemServerEnum.Crate; } }
	public bool IsOffer { get { return Type == EStoreItemServerEnum.Offer; } }
	public bool IsCard {get { return Type == EStoreItemServerEnum.CarPart || Type == EStoreItemServerEnum.Driver; }}
	public bool IsCurrency {get { return Type == EStoreItemServerEnum.SoftCurrency || Type == EStoreItemServerEnum.HardCurrency; }}
	/// <summary>
	/// This goes negative if NumberPurchased exceeds MaxAmount. IsSoldOut treats zero and anything
	/// below it the same way.
	/// </summary>
	public int LeftToBuy { get { return MaxAmount - NumberPurchased; } }
	public bool IsSoldOut { get { return LeftToBuy <= 0; } }
	/// <summary>
	/// Any positive hard price wins over the others. Example: hard 0, soft 500 and real 1.99 gives
	/// 500, and hard 0, soft 0 and real 1.99 gives 1.99.
	/// </summary>
	public float Price { get { return (HardCurrencyPrice > 0) ? HardCurrencyPrice : (IsPriceSoftCurrency) ? SoftCurrencyPrice : RealMoneyPrice;}}
	public bool IsPriceHardCurrency { get { return HardCurrencyPrice > 0; } }
	public bool IsPriceSoftCurrency { get { return SoftCurrencyPrice > 0; } }
	public bool IsPriceRealMoney { get { return RealMoneyPrice > 0; } }
	public bool IsRewardHardCurrency { get { return Type == EStoreItemServerEnum.HardCurrency; } }
	public bool IsIAP { get { return !string.IsNullOrEmpty(IAPId);}}
	/// <summary>
	/// Items priced only in real money return an empty string.
	/// </summary>
	public string CurrencyType { get { return IsPriceHardCurrency ? "hardCurrency" : IsPriceSoftCurrency? "softCurrency" : string.Empty; } }
	public bool IsMostPopular{get;set; }
	public bool IsBestValue{get;set; }

	/// <summary>
	/// This checks soft before hard, the reverse of Price, so an item with both prices reports
	/// SoftCurrency here.
	/// </summary>
	public string AnalyticPriceName
	{
		get
		{
			if(IsPriceSoftCurrency)
				return "SoftCurrency";
			if(IsPriceHardCurrency)
				return "HardCurrency";
			if(IsPriceRealMoney)
				return "RealMoney";

			return string.Empty;
		}
	}

	/// <summary>
	/// Example: Price 50 with Amount 500 gives 0.1. StoreManager compares this value across
	/// currency packs to pick the reference pack and the best-value pack.
	/// </summary>
	public float PricePerUnit {
		get { return ((float)Price / Amount); }
	}

	/// <summary>
	/// Measures how much more currency this pack gives than the reference pack for the same spend.
	/// Example: the reference is Amount 100 at Price 10, and this pack is Amount 600 at Price 50.
	/// The reference would give 50*100/10 = 500 for this price, so the result is 600*100/500 - 100
	/// = 20.
	/// </summary>
	public int CurrencyPercentageDiscount {
		get {
			if (IsCurrency) {
				// Hard-currency packs compare against the premium reference and soft-currency
				// packs against the soft reference. Both are set in
				// StoreManager.CalculateCurrencyPrices.
				StoreItem refItem = (IsRewardHardCurrency) ? StoreManager.kReferencePremiumCurrencyItem : StoreManager.kReferenceSoftCurrencyItem;

				if (refItem == null) {
					Debug.LogWarning("Trying to get Percentage discount to a store item, but no reference item found!");
					return 0;
				}

				float referenceItemPercentageOfThis = Price * refItem.Amount / refItem.Price;
				float discount = Amount * 100f / referenceItemPercentageOfThis - 100f;
				return Mathf.RoundToInt(discount);
			} else {
				return 0;
			}
		}
	}
	
	public Rarity CardRarity {
		get {
			if (IsCard) {
				// Rarity.One is the result when the item isn't a card or no card is found for
				// ItemId.
				Card card = Game.CardManager.GetCard(ItemId, 1); //rarity is possible not to one star
				if (card != null) {
					return card.Rarity;
				}
			}

			return Rarity.One;
		}
	}

	public int Bonus {
		get { return 0; }
	}

	public string Tag {
		get {
			// If both flags are set, the best-value tag takes precedence.
			if (IsBestValue) {
				return Game.Localise(LocalisationKeys.GENERAL_PRODUCT_BEST_VALUE);
			}
			if (IsMostPopular) {
				return Game.Localise(LocalisationKeys.GENERAL_PRODUCT_MOST_POPULAR);
			}

			return string.Empty;
		}
	}

	/// <summary>
	/// Numeric values arrive boxed as long, so each is unboxed as long before narrowing to int; a
	/// direct (int) cast of the boxed object would throw InvalidCastException. RealMoneyPrice is
	/// not read here, because StoreManager fills it from the platform store.
	/// </summary>
	public void Deserialise(Dictionary<string, object> entry) {
		Id = (string)entry["id"];
		DisplayName = (string)entry["displayName"];
		DisplayIcon = (string)entry["displayIcon"];
		Type = (EStoreItemServerEnum)(long)entry["type"];
		SoftCurrencyPrice = (int)(long)entry["softCurrencyPrice"];
		HardCurrencyPrice = (int)(long)entry["hardCurrencyPrice"];
		IAPId = (string)entry["iapID"];
		ItemId = (string)entry["itemId"];
		Amount = (int)(long)entry["amount"];
		MaxAmount = (int)(long)entry["maxAmount"];
		NumberPurchased = (int)(long)entry["numberPurchased"];

		// Only non-IAP items get a formatted price here. It uses Price with group separators and
		// no decimals, so 12500 becomes "12,500" under an English culture. IAP items take their
		// formatted price from the platform.
		if (string.IsNullOrEmpty(IAPId))
		{
			FormattedPrice = Price.ToString("N0");
		}
	}

	/// <summary>
	/// Car parts, drivers and boosts get a name prefixed by type and built from card data. Every
	/// other type keeps DisplayName.
	/// </summary>
	public string GetGameItemName() {
		string name = DisplayName;
		if(Type == EStoreItemServerEnum.CarPart) {
			ComponentCard component = Game.CardManager.GetComponentCard(ItemId, 1); //rarity possible not to one star
			name = component.ComponentType + "_" + component.Name;
		} else if (Type == EStoreItemServerEnum.Driver) {
			DriverCard driver = Game.CardManager.GetDriverCard(ItemId, 1); //rarity possible not to one star
			name = "Driver_" + driver.Name;
		} else if (Type == EStoreItemServerEnum.Boost) {
			var card = Game.CardManager.GetBoostCard(ItemId);
			name = "Boost_" + card.LocalisedName;
		}
		return name;
	}
	
}
