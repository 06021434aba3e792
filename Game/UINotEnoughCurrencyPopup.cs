/*
 * Tells the player they lack soft or premium currency, shows the section and title that match
 * Data.IsPremiumCurrency, and offers a jump to the matching store section. Purchases made through
 * the currency items close the popup from the purchase callback.
 */
using UI.Screens;
using UnityEngine;

public class UINotEnoughCurrencyPopup : ZalnoviaPopupBase<UINotEnoughCurrencyPopup.Data>
{
	public class Data : ZalnoviaPopupData
	{
		public bool IsPremiumCurrency;

		public Data(bool isPremiumCurrency) : base(LocalisationKeys.None, LocalisationKeys.None)
		{
			IsPremiumCurrency = isPremiumCurrency;
		}
	}

	#region Property Bindings

	[Header("Not Enough Currency Popup")]
	[SerializeField] GameObject m_softCurrency;
	[SerializeField] GameObject m_premiumCurrency;

	[SerializeField] Transform m_softCurrencyItems;
	[SerializeField] Transform m_premiumCurrencyItems;

	[SerializeField] UIButtonSpawner m_goToStoreButton;

	[Header("Title")]
	[SerializeField] ZalnoviaTextPro m_title;
	[SerializeField] LocalisationKeysClass m_titleSoftCurrency;
	[SerializeField] LocalisationKeysClass m_titlePremiumCurrency;

	#endregion

	#region Config: Setup

	protected override void Awake()
	{
		base.Awake();
	}

	protected override void OnDataReceived(UINotEnoughCurrencyPopup.Data data)
	{
		base.OnDataReceived(data);

		m_softCurrency.SetActive(!data.IsPremiumCurrency);
		m_premiumCurrency.SetActive(data.IsPremiumCurrency);

		// Each title's localisation key comes from an inspector-set LocalisationKeysClass rather
		// than a fixed key.
		m_title.text = Game.Localise(!m_data.IsPremiumCurrency ? m_titleSoftCurrency.Value : m_titlePremiumCurrency.Value);
	}

	void CreateStoreItems()
	{
		UIStoreScreen.ShowSoftCurrency(m_softCurrency, m_softCurrencyItems, ClickSoftCurrency, false);
		UIStoreScreen.ShowPremiumCurrency(m_premiumCurrency, m_premiumCurrencyItems, ClickPremiumCurrency, false);
	}

	private void ClickSoftCurrency(StoreItem item, UIStoreItem uiItem)
	{
		ZalnoviaSingleton<StoreManager>.Get.PurchaseItem(item, true, () => 
		{
			Close();
		});
	}

	private void ClickPremiumCurrency(StoreItem item, UIStoreItem uiItem)
	{
		// Soft and premium purchases differ only in the flag passed to PurchaseItem.
		ZalnoviaSingleton<StoreManager>.Get.PurchaseItem(item, false, () =>
		{
			Close();
		});
	}

	#endregion

	#region Button Actions

	public void GoToStore()
	{
		EStoreSection initialSection = m_data.IsPremiumCurrency ? EStoreSection.PremiumCurrency : EStoreSection.SoftCurrency;
		// All popups, this one included, are closed before the store opens at the section for the
		// missing currency.
		Game.ScreenManager.CloseAllPopups();
		UIStoreScreen.Show(initialSection);
	}

	#endregion
}
