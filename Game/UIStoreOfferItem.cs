/*
 * Binds one store offer, picked by index from StoreManager's current offers, to a scroll-list
 * cell. SetIndex sets the background, lays up to three offer contents into left, center and right
 * slots through SetItemDetails and DisableItemDetails, and chooses a price layout for an IAP,
 * free, discounted or full-price offer. The bound offer and the crate IDs recorded per slot are
 * kept in fields. The slot buttons use those IDs to open a crate info popup, and AttemptToBuyOffer
 * uses the offer to check affordability and start the purchase, so these handlers need a
 * successful SetIndex first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zalnovia.Core.UDP;
using UnityEngine.UI;

public class UIStoreOfferItem : F1ScrollRectItem
{
	#region Inspector Fields

	//Features a single pack of cars / drivers / currency
	[Header("Title with Large Type Above")]
	[SerializeField] private GameObject									m_largeTypeAboveTitleObject; //Acts as a toggle between this and the large type below layout
	[SerializeField] private ZalnoviaTextPro								m_largeTypeAboveTitleText;
	[SerializeField] private ZalnoviaTextPro								m_largeTypeAboveSubtitleText;

	//Features a single pack of cars / drivers / currency
	[Header("Title with Large Type Below")]
	[SerializeField] private GameObject									m_largeTypeBelowTitleObject; //Acts as a toggle between this and the large type above layout
	[SerializeField] private ZalnoviaTextPro								m_largeTypeBelowTitleText;
	[SerializeField] private ZalnoviaTextPro								m_largeTypeBelowSubtitleText;

	[Header("Regular Offer Layout")]
	[SerializeField] private GameObject									m_offerButtonLayout; //Acts as a toggle between this and the three stake layout

	[SerializeField] private ZalnoviaTextPro								m_regularPrice; //Current price e.g. $4.99 or 120
	[SerializeField] private ZalnoviaImage									m_softCurrencyIcon;
	[SerializeField] private ZalnoviaImage									m_hardCurrencyIcon;

	//Shows the price as strikethrough and a new amount to buy the pack
	[Header("3-Stake Offer Layout")]
	[SerializeField] private GameObject									m_threeStakeButtonLayout; //Acts as a toggle between this and the regular offer layout

	[SerializeField] private ZalnoviaTextPro								m_threeStrikeOldPrice;
	[SerializeField] private ZalnoviaTextPro								m_threeStrikeNewPrice;

	//Item on the left of the pack
	[Header("Left Item")]
	[SerializeField] private ZalnoviaImage									m_leftItemIcon;
	[SerializeField] private ZalnoviaImage									m_leftItemIconAdditive; //acts as an additive effect
	[SerializeField] private ZalnoviaText									m_leftItemTitle;
	[SerializeField] private ZalnoviaButton								m_leftItemButton;

	//Item on the right of the pack
	[Header("Center Item")]
	[SerializeField] private ZalnoviaImage									m_rightItemIcon;
	[SerializeField] private ZalnoviaImage									m_rightItemIconAdditive; //acts as an additive effect
	[SerializeField] private ZalnoviaText									m_rightItemTitle;
	[SerializeField] private ZalnoviaButton								m_rightItemButton;

	//Item in the middle of the pack
	[Header("Right Item")]
	[SerializeField] private ZalnoviaImage									m_centerItemIcon;
	[SerializeField] private ZalnoviaImage									m_centerItemIconAdditive; //acts as an additive effect
	[SerializeField] private ZalnoviaText									m_centerItemTitle;
	[SerializeField] private ZalnoviaButton								m_centerItemButton;

	[Header("General")]
	[SerializeField] private ZalnoviaText									m_valueBannerText;
	[SerializeField] private CountdownTimer								m_dealEndsTimer;
	[SerializeField] private ZalnoviaImage									m_background;
	[SerializeField] private ZalnoviaText									m_offerDescriptionText;
	[SerializeField] private ZalnoviaText									m_offerDate;
	#endregion //Inspector Fields

	public Action<StoreOfferItem, UIStoreOfferItem>    OnClickPurchase;

	/// <summary>
	/// Set by each successful SetIndex and read by the buy handlers; it stays null until the first
	/// binding.
	/// </summary>
	private StoreOfferItem                         		m_currentStoreOfferItem;

	/// <summary>
	/// Filled only when a crate lands in that slot and not cleared by SetIndex; each slot button is
	/// shown again only for a crate in the current offer.
	/// </summary>
	private string						m_leftCrateID;
	private string						m_centerCrateID;
	private string						m_rightCrateID;

	public override bool SetIndex( int index )
	{
		List<StoreOfferItem> currentOfferItems = ZalnoviaSingleton<StoreManager>.Get.GetCurrentOffers();

		// An index at or past the end of the offer list leaves the cell untouched and reports
		// false.
		if ( currentOfferItems.Count <= index )
		{
			return false;
		}

		m_currentStoreOfferItem = currentOfferItems[ index ];

		//Background colour for the pack
		m_background.sprite = Game.Palette.GetOfferBackgroundByName( m_currentStoreOfferItem.BackgroundImage );

		int itemsCount = m_currentStoreOfferItem.Contents.Count;

		//Disable all buttons
		m_leftItemButton.gameObject.SetActive( false );
		m_centerItemButton.gameObject.SetActive( false );
		m_rightItemButton.gameObject.SetActive( false );

		//GO through contents of the pack and set the UI up accordingly
		for ( int i = 0; i < 3; i++ )
		{
			// Only slots 0 to 2 are visited, so contents past the third are never shown; slots
			// beyond the content count are hidden, and the rest are filled.
			if( i >= itemsCount )
			{
				DisableItemDetails( i, itemsCount );
			}
			else
			{
				SetItemDetails( i, itemsCount );
			}
		}

		// IAP offers show the store's formatted price and no currency icon; the other branch
		// prices the offer in soft or hard currency.
		if ( m_currentStoreOfferItem.IsIAP == true )
		{
			//We're showing an IAP offer
			m_softCurrencyIcon.gameObject.SetActive( false );
			m_hardCurrencyIcon.gameObject.SetActive( false );

			m_largeTypeBelowTitleObject.SetActive( false );
			m_largeTypeAboveTitleObject.SetActive( true );

			m_largeTypeAboveSubtitleText.text = m_currentStoreOfferItem.Description;
			m_largeTypeAboveTitleText.text = m_currentStoreOfferItem.DisplayName;
			m_regularPrice.text = m_currentStoreOfferItem.FormattedPrice;

			m_threeStakeButtonLayout.SetActive( false );
			m_offerButtonLayout.SetActive( true );
		}
		else
		{
			//We're showing a non-IAP offer
			m_softCurrencyIcon.gameObject.SetActive( m_currentStoreOfferItem.IsPriceSoftCurrency );
			m_hardCurrencyIcon.gameObject.SetActive ( m_currentStoreOfferItem.IsPriceHardCurrency );

			m_largeTypeBelowTitleObject.SetActive( false );
			m_largeTypeAboveTitleObject.SetActive( true );

			// The larger of the two currency prices decides the layout: soft 0 and hard 120 give a
			// cost of 120.
			int cost = Mathf.Max( m_currentStoreOfferItem.SoftCurrencyPrice, m_currentStoreOfferItem.HardCurrencyPrice );
			m_largeTypeAboveSubtitleText.text = m_currentStoreOfferItem.Description;
			m_largeTypeAboveTitleText.text = m_currentStoreOfferItem.DisplayName;

			// A cost of 0 shows the localised free label. Otherwise, a NonDiscountedPrice above
			// the cost, say 200 against 120, switches to the strikethrough layout with Price as
			// the new amount and NonDiscountedPrice as the old one; anything else shows Price in
			// the regular layout.
			if( cost == 0 )
			{
				m_regularPrice.text = Game.Localise(LocalisationKeys.CRATE_FREE);

				m_threeStakeButtonLayout.SetActive( false );
				m_offerButtonLayout.SetActive( true );
			}
			else if ( m_currentStoreOfferItem.NonDiscountedPrice > cost )
			{
				//We're showing an offer at a discount			
				m_threeStrikeNewPrice.text = m_currentStoreOfferItem.Price.ToString();
				m_threeStrikeOldPrice.text = m_currentStoreOfferItem.NonDiscountedPrice.ToString();

				m_threeStakeButtonLayout.SetActive( true );
				m_offerButtonLayout.SetActive( false );
			}
			else
			{
				//We're showing an offer at full price				
				m_regularPrice.text = m_currentStoreOfferItem.Price.ToString();

				m_threeStakeButtonLayout.SetActive( false );
				m_offerButtonLayout.SetActive( true );
			}

			m_largeTypeBelowSubtitleText.text = m_currentStoreOfferItem.Description;
		}

		// Timer, banner and details text are set for every offer, whatever its type.
		m_dealEndsTimer.TargetDate = m_currentStoreOfferItem.OfferEnd;
		m_valueBannerText.text = m_currentStoreOfferItem.BadgeText;
		m_offerDescriptionText.text = m_currentStoreOfferItem.OfferDetails;
		{
			// A SpecialOfferBackgrounds entry whose ReadableName equals BackgroundImage replaces
			// the palette sprite set earlier; the loop does not stop at a match, so the last match
			// wins, and with no match the earlier sprite stays.
			string key = m_currentStoreOfferItem.BackgroundImage;
			for(int i = 0; i < Game.Palette.SpecialOfferBackgrounds.Length; i++)
			{
				if(Game.Palette.SpecialOfferBackgrounds[i].ReadableName == key)
				{
					m_background.sprite = Game.Palette.SpecialOfferBackgrounds[i].BackgroundSprite;
				}
			}
		}

		// The date label is optional; ToShortDateString formats OfferStart with the current
		// culture.
		if ( m_offerDate != null )
		{
			m_offerDate.text = m_currentStoreOfferItem.OfferStart.ToShortDateString();
		}
		// Reported on every successful SetIndex, so binding the same offer again reports it again.
		ZalnoviaSingleton<AnalyticsCollector>.Get.OfferShown(m_currentStoreOfferItem);
		return true;
	}

	//Hides the offer item gameobject and the title parent gameobject
	private void DisableItemDetails( int imageIndex, int numItems )
	{
		// Chooses what to hide so it complements SetItemDetails. With one item, slot 0 shows the
		// center icon under the left title, so slot 1 hides the left icon and the center title,
		// and slot 2 hides the right icon and title. With two items, slots 0 and 1 use left and
		// right, so slot 2 hides the center icon and title.
		ZalnoviaImage imageFront = m_leftItemIcon;
		ZalnoviaImage imageAdditive = m_leftItemIconAdditive;
		ZalnoviaText title = m_leftItemTitle;

		if( imageIndex == 1 )
		{
			imageFront = m_leftItemIcon;  
			imageAdditive = m_leftItemIconAdditive;
			title = m_centerItemTitle;
		}

		if( imageIndex == 2 ) //This should never be 3...
		{
			title = m_rightItemTitle;

			if( numItems == 1 ) //main prize on right
			{
				imageFront = m_rightItemIcon;
				imageAdditive = m_rightItemIconAdditive;
			}

			if( numItems == 2 ) //main prize in middle
			{
				imageFront = m_centerItemIcon;
				imageAdditive = m_centerItemIconAdditive;
				title = m_centerItemTitle;
			}
		}

		imageFront.gameObject.SetActive( false );
		imageAdditive.gameObject.SetActive( false );
		// The title's parent is toggled rather than the label itself, so whatever shares that
		// parent appears and disappears with it.
		title.transform.parent.gameObject.SetActive( false );
	}

	//Sets the offer item gameobject and the title parent gameobject as enabled
	private void SetItemDetails( int imageIndex, int numItems )
	{
		// SetIndex calls this only with an imageIndex below the content count.
		RewardData.Type pieceType = m_currentStoreOfferItem.Contents[ imageIndex ].Type;
		string iD = m_currentStoreOfferItem.Contents[ imageIndex ].ID;
		int amount = m_currentStoreOfferItem.Contents[ imageIndex ].Amount;
		string headset = m_currentStoreOfferItem.Contents[imageIndex].DisplayIcon;

		// Placement depends on the content count: a single item goes to the center icon with the
		// left title, two items go left then right, and three go center, left, right, each with
		// its matching title.
		ZalnoviaImage imageFront = null;
		ZalnoviaImage imageAdditive = null;
		ZalnoviaText title = m_leftItemTitle;

		//Determine which ZalnoviaText and ZalnoviaImage gameobject to use based on the item type and total count

		if( imageIndex == 0 )
		{ 
			if( numItems == 1 )//Middle item
			{
				imageFront = m_centerItemIcon;
				imageAdditive = m_centerItemIconAdditive;
				title = m_leftItemTitle;

				// Only crates record an ID and reveal the slot's button, which opens a crate info
				// popup for that ID.
				if ( pieceType == RewardData.Type.Crate )
				{
					m_centerCrateID = iD;
					m_centerItemButton.gameObject.SetActive( true );
				}
			}
			else if( numItems == 2 )//Left item
			{
				imageFront = m_leftItemIcon;
				imageAdditive = m_leftItemIconAdditive;
				title = m_leftItemTitle;

				if ( pieceType == RewardData.Type.Crate )
				{
					m_leftCrateID = iD;
					m_leftItemButton.gameObject.SetActive( true );
				}
			}
			else if( numItems == 3 )//Middle item
			{
				imageFront = m_centerItemIcon;
				imageAdditive = m_centerItemIconAdditive;
				title = m_centerItemTitle;

				if ( pieceType == RewardData.Type.Crate )
				{
					m_centerCrateID = iD;
					m_centerItemButton.gameObject.SetActive( true );
				}
			}
		}
		else if( imageIndex == 1 )
		{
			if( numItems == 2 ) //Right item (2nd item)
			{
				imageFront = m_rightItemIcon;
				imageAdditive = m_rightItemIconAdditive;
				title = m_rightItemTitle;

				if ( pieceType == RewardData.Type.Crate )
				{
					m_rightCrateID = iD;
					m_rightItemButton.gameObject.SetActive( true );
				}
			}
			else if( numItems == 3 ) //Left item
			{
				imageFront = m_leftItemIcon;
				imageAdditive = m_leftItemIconAdditive;
				title = m_leftItemTitle;

				if ( pieceType == RewardData.Type.Crate )
				{
					m_leftCrateID = iD;
					m_leftItemButton.gameObject.SetActive( true );
				}
			}
		}
		else if( imageIndex == 2 )
		{
			imageFront = m_rightItemIcon;
			imageAdditive = m_rightItemIconAdditive;
			title = m_rightItemTitle;

			if ( pieceType == RewardData.Type.Crate )
			{
				m_rightCrateID = iD;
				m_rightItemButton.gameObject.SetActive( true );
			}
		}

		imageFront.gameObject.SetActive( true );
		imageAdditive.gameObject.SetActive( true );
		title.transform.parent.gameObject.SetActive( true );

		// Scale and pivot are reset to defaults because the crate and single-currency cases below
		// change them, and those changes would otherwise carry over from an earlier SetIndex on
		// this cell.
		imageFront.transform.localScale = imageAdditive.transform.localScale = new Vector3( 1, 1, 1 );

		imageAdditive.rectTransform.pivot = imageFront.rectTransform.pivot = new Vector2( 0.5f, 0.5f );

		// Every case labels the slot as "X", then the amount with group separators and no
		// decimals, then a name; an amount of 1500 reads "X1,500 " plus the name under an English
		// culture.
		switch ( pieceType )
		{
			case RewardData.Type.Boost:
				BoostCard boostCard = Game.CardManager.GetBoostCard( iD );
				imageFront.sprite = Resources.Load<Sprite>(boostCard.Icon);
				imageAdditive.sprite = imageFront.sprite;
				title.text = "X" + amount.ToString( "N0" ) + " " + boostCard.Name;
				break;
			case RewardData.Type.CarPart:
				ComponentCard componentCard = Game.CardManager.GetComponentCard( iD, 1 );
				imageFront.sprite = Game.Palette.ComponentImage( componentCard );
				imageAdditive.sprite =  imageFront.sprite;
				title.text = "X" + amount.ToString( "N0" ) + " " + componentCard.Name;
				break;
			case RewardData.Type.Driver:
				DriverCard driverCard = Game.CardManager.GetDriverCard( iD, 1 );
				imageFront.sprite = Resources.Load<Sprite>(driverCard.Icon);
				imageAdditive.sprite = imageFront.sprite;
				title.text = "X" + amount.ToString( "N0" ) + " " + driverCard.Name;
				break;
			case RewardData.Type.SoftCurrency:
				// Only a lone currency item gets this sprite, enlarged 1.55 times on both images;
				// alongside other items a different sprite is loaded at scale 1.
				if( numItems == 1 )
				{
					imageFront.sprite = Resources.Load<Sprite>("coin_specialoffer_icon");
					imageFront.transform.localScale = imageAdditive.transform.localScale = new Vector3(1.55f, 1.55f, 1.55f);
				}
				else
				{
					imageFront.sprite = Resources.Load<Sprite>("coin_specialoffer_left_icon");
				}
				imageAdditive.sprite = imageFront.sprite;
				title.text = "X" + amount.ToString( "N0" ) + " " + Game.Localise(LocalisationKeys.GENERAL_PRODUCT_SOFT_CURRENCY);
				break;
			case RewardData.Type.HardCurrency:
				if( numItems == 1 )
				{
					imageFront.sprite = Resources.Load<Sprite>("cash_specialoffer_icon");
					imageFront.transform.localScale = imageAdditive.transform.localScale = new Vector3(1.55f, 1.55f, 1.55f);
				}
				else
				{
					imageFront.sprite = Resources.Load<Sprite>("cash_specialoffer_right_icon");
				}
				imageAdditive.sprite = imageFront.sprite;
				title.text = "X" + amount.ToString( "N0" ) + " " + Game.Localise(LocalisationKeys.GENERAL_PRODUCT_PREMIUM_CURRENCY);
				break;
			case RewardData.Type.Crate:
				Crate crate = ZalnoviaSingleton<CrateManager>.Get.GetCrate( iD );
				imageFront.sprite = Game.Palette.CrateIconClosed( crate.CrateType );
				imageAdditive.sprite = imageFront.sprite;

				// Crates are scaled 1.35 on x and y only, and the pivot moves to 0.55 on x.
				imageFront.transform.localScale = imageAdditive.transform.localScale = new Vector3( 1.35f, 1.35f, 1.0f );

				imageAdditive.rectTransform.pivot = imageFront.rectTransform.pivot = new Vector2( 0.55f, 0.5f );

				// The crate's localised name is passed as the format argument of the
				// CRATE_TYPE_LABEL string.
				title.text = "X" + amount.ToString( "N0" ) + " " + Game.Localise( LocalisationKeys.CRATE_TYPE_LABEL, new object[] { crate.LocalisedName } );
				break;
		}
	}

	public void LeftButtonPressed()
	{
		// Null until a crate has been placed in this slot; until then the press does nothing.
		if ( m_leftCrateID != null )
		{
			ZalnoviaScreenManager.OpenPopup( PopupNames.CrateInfoPopup, new UICrateInfoPopup.Data( m_leftCrateID ) );
		}
	}

	public void RightButtonPressed()
	{
		if ( m_rightCrateID != null )
		{
			ZalnoviaScreenManager.OpenPopup( PopupNames.CrateInfoPopup, new UICrateInfoPopup.Data( m_rightCrateID ) );
		}
	}

	public void CenterButtonPressed()
	{
		if ( m_centerCrateID != null )
		{
			ZalnoviaScreenManager.OpenPopup( PopupNames.CrateInfoPopup, new  UICrateInfoPopup.Data( m_centerCrateID ) );
		}
	}

	public void AttemptToBuyOffer()
	{
		// CanAfford checks the whole offer. On failure, the popup is told whether the missing
		// currency is hard currency.
		if ( Game.SessionState.CanAfford( m_currentStoreOfferItem ) == true )
		{
			BuyOffer();
		}
		else
		{
			//Show not enough currency popup but with expected currency set correctly
			UINotEnoughCurrencyPopup.Data data = new UINotEnoughCurrencyPopup.Data( m_currentStoreOfferItem.IsPriceHardCurrency );
			ZalnoviaScreenManager.OpenPopup( PopupNames.NotEnoughCurrencyPopup, data );
		}
	}

	private void BuyOffer()
	{
		// All open popups are closed before StoreManager.PurchaseOffer starts, with
		// OnOfferPurchaseSuccess passed as its callback.
		Game.ScreenManager.CloseAllPopups();

		ZalnoviaSingleton<StoreManager>.Get.PurchaseOffer( m_currentStoreOfferItem, true, OnOfferPurchaseSuccess, null );
	}

	public void OnOfferPurchaseSuccess()
	{
	}
}
