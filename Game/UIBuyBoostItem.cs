/*
 * Displays one store offer of boosts, with the amount, the boost's icon and the price, and buys it
 * when clicked. Before a race the purchase goes through a race command; anywhere else it goes
 * through the store manager, which may send the user to the store. Refresh turns the animator's On
 * flag on or off according to affordability.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class UIBuyBoostItem : MonoBehaviour
{
	[SerializeField]
	private ZalnoviaText 	m_boostsAmount;
	[SerializeField]
	private ZalnoviaImage	m_boostIcon;
	[SerializeField]
	private ZalnoviaTextPro		m_price;
	[SerializeField]
	private ZalnoviaAnimatedUI m_animator;

	private StoreItem m_storeItem;
	private bool m_sendToStoreIfNotEnoughCurrency;
	private Action m_onPurchase;

	public void SetItem(StoreItem boostStoreItem, bool sendToStoreIfNotEnoughCurrency, Action onPurchase)
	{
		CardManager cardMgr = Game.CardManager;
		var card = cardMgr.GetBoostCard(boostStoreItem.ItemId);

		m_storeItem = boostStoreItem;
		m_sendToStoreIfNotEnoughCurrency = sendToStoreIfNotEnoughCurrency;

		m_boostsAmount.text = "+" + boostStoreItem.Amount;
        m_boostIcon.sprite = Resources.Load<Sprite>(card.Icon);
		m_price.text = boostStoreItem.Price.ToString("N0");

		Refresh();

		m_onPurchase = onPurchase;
	}

	public void OnClickPurchase()
	{
		// In the pre-race mode the purchase is sent as a race command using the store item's Id;
		// the onPurchase callback is not used on this path.
		if (Game.RaceMode == QuaroLia.RaceMode.PreRace)
		{
			Game.Race.CmdPurchaseBoosts(m_storeItem.Id);
		}
		else
		{
			//clicked from  equip select screen, purchase store item and then go to store
			ZalnoviaSingleton<StoreManager>.Get.PurchaseItem(m_storeItem, m_sendToStoreIfNotEnoughCurrency, m_onPurchase);
		}
	}

	public void Refresh()
	{
		// On is always true when unaffordable purchases may send the user to the store; otherwise
		// it depends on CanAfford.
		bool on = m_sendToStoreIfNotEnoughCurrency || (!m_sendToStoreIfNotEnoughCurrency && Game.SessionState.CanAfford(m_storeItem));
		if (m_animator != null)
		{
			m_animator.SetBool("On", on);
		}
	}
}
