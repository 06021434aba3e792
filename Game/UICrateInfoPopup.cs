/*
 * Shows the contents and unlock state of one crate, which comes from one of three sources: an
 * owned slot, a store item offered for purchase, or a bare crate ID. OnDataReceived finds the
 * Crate definition and, for owned slots only, the CrateRecord, then fills the title, icon and card
 * counts. Update re-runs the unlock-info and button refreshes every frame, so the countdown and
 * the visible actions follow the record as it starts unlocking, finishes or is rushed. The click
 * handlers pass the action to CrateManager or StoreManager and close the popup.
 */
using UnityEngine;
using TMPro;

public class UICrateInfoPopup : ZalnoviaPopupBase<UICrateInfoPopup.Data>
{
	#region Data

	/// <summary>
	/// Each constructor sets one source and leaves the other two at null or -1, which is how
	/// OnDataReceived tells them apart.
	/// </summary>
	public class Data : ZalnoviaPopupData
	{
		public Data(int slotIndex) : base(LocalisationKeys.None, LocalisationKeys.None)
		{
			StoreItem = null;
			SlotIndex = slotIndex;
			CrateID   = null;
		}

		public Data(StoreItem storeItem) : base(LocalisationKeys.None, LocalisationKeys.None)
		{
			StoreItem = storeItem;
			SlotIndex = -1;
			CrateID   = null;
		}

		public Data(string crateID) : base(LocalisationKeys.None, LocalisationKeys.None)
		{
			CrateID   = crateID;
			StoreItem = null;
			SlotIndex = -1;
		}

		public string CrateID    {get; protected set;}
		public int SlotIndex     {get; protected set;}
		public StoreItem StoreItem {get; protected set;}

		/// <summary>
		/// True only for data built from a slot index of zero or more, because store-item and
		/// crate-ID data always have SlotIndex -1.
		/// </summary>
		public bool IsOwnedCrate
		{
			get 
			{
				return (StoreItem == null) && (SlotIndex >= 0);
			}
		}
	}

	#endregion

	#region Property Bindings

	[Header("Crate Info Popup")]
	[SerializeField] ZalnoviaTextPro m_titleSeries;  
	[SerializeField] ZalnoviaText m_titleCrate;

	[SerializeField] UICrateIcon m_crateIcon;

	[Header("Card Drops")]
	[SerializeField] ZalnoviaText m_numberOfTotalCards;
	[SerializeField] ZalnoviaText m_numberOfRareCards;
	[SerializeField] ZalnoviaText m_numberOfEpicCards;

	[SerializeField] ZalnoviaText m_divisionPerksTotal;
	[SerializeField] ZalnoviaText m_divisionPerksRare;
	[SerializeField] ZalnoviaText m_divisionPerksEpic;

	[SerializeField] GameObject m_rareParent;
	[SerializeField] GameObject m_epicParent;
	[SerializeField] GameObject m_guaranteedParent;

	[Header("Unlock Info")]
	[SerializeField] GameObject m_buttonParent;
	[SerializeField] GameObject m_unlockInfoParent;

	[SerializeField] GameObject m_cantUnlockRushInstead;

	[SerializeField] CountdownTimer m_timeToUnlock;
	[SerializeField] UIButtonSpawner m_startUnlockButton;
	[SerializeField] UIButtonSpawner m_rushUnlockButton;
	[SerializeField] UIButtonSpawner m_openButton;
	[SerializeField] UIButtonSpawner m_purchaseButton;
	[SerializeField] ZalnoviaTextPro m_timeToUnlockText;

	#endregion

	#region Locals

	int m_slotIndex;
	/// <summary>
	/// Set only for owned crates and null otherwise; the unlock display and most button handlers
	/// treat a non-null record as the owned-crate case.
	/// </summary>
	CrateRecord m_crateRecord;
	Crate m_crate;

	#endregion

	#region Config: Setup

	protected override void OnDataReceived(Data data)
	{
		base.OnDataReceived(data);

		// Cleared first so that a popup reused for a store or ID crate does not keep the record
		// from an earlier owned slot.
		m_crateRecord = null;
		if (data.IsOwnedCrate)
		{
			m_crateRecord = ZalnoviaSingleton<CrateManager>.Get.GetCrateRecordInSlot(data.SlotIndex);
			m_crate = ZalnoviaSingleton<CrateManager>.Get.GetCrate(m_crateRecord.CrateID);
		}
		else if (data.StoreItem != null)
		{
			m_crate = ZalnoviaSingleton<CrateManager>.Get.GetCrate(data.StoreItem.ItemId);
		}
		else if(data.CrateID != null)
		{
			m_crate = ZalnoviaSingleton<CrateManager>.Get.GetCrate(data.CrateID);
		}

		if(m_crate != null)
		{
			m_crateIcon.CrateType = m_crate.CrateType;

			m_titleCrate.text = m_crate.LocalisedName;
			m_titleSeries.text = Game.Localise(LocalisationKeys.CARDSTATSPOPUP_SERIES_UNLOCK, m_crate.Series);
		}

		refreshCardNumbers();
		refreshUnlockInfo();
		refreshUnlockButtons();

		// Refresh rush cost when bought (using ManyItems crate purchase)
		if(m_crateRecord != null)
		{
			m_rushUnlockButton.SetupPurchase(m_crateRecord.RushCost, true);
		}
	}

	void Update()
	{
		refreshUnlockInfo();
		refreshUnlockButtons();
	}

	void refreshUnlockInfo()
	{
		// Store and ID crates have no record, so there is no unlock timer to show.
		if(m_crateRecord == null)
		{
			return;
		}
		
		if(m_crateRecord.IsUnlocking)
		{
			m_timeToUnlock.enabled = true;
			m_timeToUnlock.TargetDate = m_crateRecord.ExpiryDate;
		}
		else
		{
			// Disable so that it doesn't keep drawing
			m_timeToUnlock.enabled = false;
			// When the record is not unlocking, the record's SetUnlockTime writes the text instead
			// of a running timer.
			m_crateRecord.SetUnlockTime(m_timeToUnlockText);
		}
	}

	void refreshCardNumbers()
	{
		// With no resolved crate, the counts fall back to 2 total cards and no guaranteed rares or
		// epics.
		int totalCards = m_crate == null ? 2 : m_crate.TotalCards;
		int rareCards = m_crate == null ? 0 : m_crate.GuaranteedRares;
		int epicCards = m_crate == null ? 0 : m_crate.GuaranteedEpics;

		// The multiplier minus 100 is used as an extra percentage. For example, 125 gives 25, so
		// the perk rows show, and 10 total cards gives Mathf.Ceil(10 * 25 * 0.01) = 3 extra. A
		// multiplier of 100 or less hides the rows.
		float divisionMultiplier = Game.LeaderboardManager.GetCurrentDivisionData().CardDropMultiplier - 100;
		bool hasDiviionPerk = divisionMultiplier > 0;

		m_numberOfTotalCards.text = string.Format("x{0}", totalCards);
		m_numberOfRareCards.text = string.Format("{0} {1}", rareCards, Game.Palette.GetRarityName(Rarity.RARE));
		m_numberOfEpicCards.text = string.Format("{0} {1}", epicCards, Game.Palette.GetRarityName(Rarity.EPIC));

		// Each guaranteed row shows only when its count is nonzero, and the shared guaranteed
		// header shows only when at least one of them does.
		m_rareParent.SetActive(rareCards > 0);
		m_epicParent.SetActive(epicCards > 0);
		m_guaranteedParent.SetActive((rareCards > 0) || (epicCards > 0));

		m_divisionPerksTotal.gameObject.SetActive(hasDiviionPerk);
		m_divisionPerksRare.gameObject.SetActive(hasDiviionPerk);
		m_divisionPerksEpic.gameObject.SetActive(hasDiviionPerk);
		if(hasDiviionPerk)
		{
			m_divisionPerksTotal.text = Game.Localise(LocalisationKeys.CRATE_INFO_DIVISION_PERKS, Mathf.Ceil(totalCards * divisionMultiplier * 0.01f));
			m_divisionPerksRare.text = Game.Localise(LocalisationKeys.CRATE_INFO_DIVISION_PERKS, Mathf.Ceil(rareCards * divisionMultiplier * 0.01f));
			m_divisionPerksEpic.text = Game.Localise(LocalisationKeys.CRATE_INFO_DIVISION_PERKS, Mathf.Ceil(epicCards * divisionMultiplier * 0.01f));
		}
	}

	void refreshUnlockButtons()
	{
		// An owned record is in one of four states. Unlocking shows rush. Idle while another crate
		// is unlocking shows the cannot-unlock notice with rush. Idle with nothing unlocking shows
		// start. Unlocked shows open.
		if (m_crateRecord != null && m_data.IsOwnedCrate)
		{
			bool unlocking = m_crateRecord.IsUnlocking;
			bool unlocked = m_crateRecord.Unlocked;

			if(unlocking && !unlocked)
			{
				m_unlockInfoParent.SetActive(true);
				m_rushUnlockButton.gameObject.SetActive(true);
				m_cantUnlockRushInstead.SetActive(false);
				m_startUnlockButton.gameObject.SetActive(false);
				m_openButton.gameObject.SetActive(false);
			}
			else if(!unlocking && !unlocked && ZalnoviaSingleton<CrateManager>.Get.NumUnlocking != 0)
			{
				m_cantUnlockRushInstead.SetActive(true);
				m_rushUnlockButton.gameObject.SetActive(true);

				m_unlockInfoParent.SetActive(false);
				m_startUnlockButton.gameObject.SetActive(false);
				m_openButton.gameObject.SetActive(false);
			}
			else if(!unlocking && !unlocked)
			{
				m_unlockInfoParent.SetActive(true);
				m_startUnlockButton.gameObject.SetActive(true);
				m_cantUnlockRushInstead.SetActive(false);
				m_openButton.gameObject.SetActive(false);
				m_rushUnlockButton.gameObject.SetActive(false);
			}
			else if (unlocked)
			{
				m_unlockInfoParent.SetActive(true);
				m_openButton.gameObject.SetActive(true);
				m_startUnlockButton.gameObject.SetActive(false);
				m_cantUnlockRushInstead.SetActive(false);
				m_rushUnlockButton.gameObject.SetActive(false);
			}
		}

        // This is for purchasing un-owned crates
		if (m_data != null && !m_data.IsOwnedCrate && m_data.StoreItem != null)
		{
			m_purchaseButton.gameObject.SetActive(true);
			m_unlockInfoParent.SetActive(false);
			m_purchaseButton.SetupPurchase(m_data.StoreItem);
			m_buttonParent.SetActive(true);
		}
		else if (m_data != null && m_data.IsOwnedCrate)
		{
			m_purchaseButton.gameObject.SetActive(false);
			m_buttonParent.SetActive(true);
			m_unlockInfoParent.SetActive(true);
		}
		else if(m_crateRecord == null)
		{
			m_buttonParent.SetActive(false);
			m_unlockInfoParent.SetActive(false);
		}	
	}

	public void ClickPurchaseButton()
	{
		// Owned crates are unlocked or opened rather than bought, so the purchase click does
		// nothing for them.
		if (m_data != null && m_data.IsOwnedCrate)
		{
			return;
		}
		
		StoreItem item = m_data.StoreItem;
		// The popup is closed from the callback given to PurchaseItem, not straight away.
		ZalnoviaSingleton<StoreManager>.Get.PurchaseItem(item, true, () => 
		{
			Close();
		});
	}

	#endregion

	#region Gameplay: Buttons

	public void ClickOpenButton()
	{
		// A normal open without premium currency is allowed only once the record reports Unlocked.
		if(m_crateRecord != null && m_crateRecord.Unlocked)
		{
			OpenCrate(false);
		}
	}

	public void ClickRushUnlockButton()
	{
		// Rushing needs at least RushCost in premium currency; holding 40 against a cost of 40 is
		// enough. Otherwise the not-enough-currency popup opens in premium mode.
		if(Game.SessionState.PremiumCurrency >= m_crateRecord.RushCost)
		{
			OpenCrate(true);
		}
		else
		{
			UINotEnoughCurrencyPopup.Data data = new UINotEnoughCurrencyPopup.Data(true);
			ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, data);
		}
	}

	public void ClickStartUnlockButton()
	{
		// Only one crate may unlock at a time, so the start is refused while CrateManager reports
		// any crate unlocking or this record already is.
		if(m_crateRecord != null && !m_crateRecord.IsUnlocking && ZalnoviaSingleton<CrateManager>.Get.NumUnlocking == 0)
		{
			ZalnoviaSingleton<CrateManager>.Get.UnlockCrate(m_crateRecord);
			Close();
		}
	}

	void OpenCrate(bool rushWithPremium)
	{
		// The popup closes before CrateManager opens the crate, and the flag chooses between a
		// normal open and a premium rush.
		Close();
		ZalnoviaSingleton<CrateManager>.Get.OpenCrate(m_crateRecord, rushWithPremium);
	}

	#endregion
}
