/*
 * Displays one boost card in either of two modes. As an inventory item it may send the user to the
 * store when unaffordable; in the equip popup it tracks selection and equipped state. Show fills
 * in the icon, name, owned count and effect rows and sets animator flags, and in local matches it
 * hides and disables buying. Select reports the boost GUID through OnSelect, ToggleEquipSelect
 * raises OnHighlighted when the tile becomes selected, and OpenBuyMore clears any notification for
 * the boost before opening the buy popup.
 */
using System;


using TMPro;

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class UIBoost : MonoBehaviour
{
	/// <summary>
	/// Receives this tile and the boost GUID when Select is called; with no handler, Select does
	/// nothing.
	/// </summary>
	public Action<UIBoost, string>	OnSelect;
	public Action<UIBoost>			OnHighlighted;

	const string kTriggerNameMenu = "Boost_Menu";
	const string kTriggerNameEquip = "Boost_Equip";
	const string kTriggerNameEquipped = "Boost_Equipped";

	[SerializeField]
	private ZalnoviaAnimatedUI		m_animator;
	[SerializeField]
	private ZalnoviaImage			m_icon;
	[SerializeField]
	private ZalnoviaTextPro				m_name;
	[SerializeField]
	private ZalnoviaText			m_ownCount;
	[SerializeField] 
	private ZalnoviaAnimatedUI		m_animatorStoreButton;
	[SerializeField]
	private UIBoostEffect[]		m_boostEffects;
	[SerializeField]
	private ZalnoviaButton			m_buyButton;

	BoostCard					m_boost;
	/// <summary>
	/// Passed on to the buy popup; true only when shown as an inventory item.
	/// </summary>
	bool						m_sendToStoreIfCantAfford;
	bool						m_isEquipState;
	bool						m_isSelected;
	[SerializeField]
	GameObject					m_buybuttonText;

	private void Awake()
	{
		if (m_animator == null)
		{
			m_animator = GetComponent<ZalnoviaAnimatedUI>();
		}
	}

	public void ShowAsInventoryItem(BoostCard boost)
	{
		m_sendToStoreIfCantAfford = true;
		m_isEquipState = false;
		Show(boost);
	}

	public void ShowInEquip(BoostCard boost)
	{
		m_sendToStoreIfCantAfford = false;
		m_isEquipState = true;
		Show(boost);
		// Called after Show because IsEquipped reads m_boost, which Show sets.
		m_animator.SetBool("IsEquipped", IsEquipped());
	}

	public void Show(BoostCard boost)
	{
		m_boost = boost;

		// The owned count drives the owned flag, the buy label and the count text; "N0" adds group
		// separators, so 1200 shows as 1,200.
		int count = Game.CardManager.GetCardRecordAmount(boost.GUID);
		m_icon.sprite = Resources.Load<Sprite>(boost.Icon);

		m_name.text = boost.LocalisedName;
		m_ownCount.text = Game.Localise(LocalisationKeys.GENERAL_OWNED_COUNT, count.ToString("N0"));

		ShowBoostEffects();
		m_animator.SetBool("IsOwned", count > 0);
		m_animator.SetBool("IsInEquipPopup", m_isEquipState);
		m_animator.SetBool("IsSelected", false);

		// In a local match the buy label is hidden only when none are owned; otherwise it stays
		// visible.
		if (Game.MatchMaking.LocalMatch && count <= 0)
		{
			m_buybuttonText.SetActive(false);
		}
		else
		{
			m_buybuttonText.SetActive(true);
		}

		if (Game.MatchMaking.LocalMatch)
		{
			m_animator.SetBool("HideBuy", true);
			m_buyButton.interactable = false;
		}
		else
		{
			m_animator.SetBool("HideBuy", false);
			m_buyButton.interactable = true;
		}

		UpdateNewState(m_boost.GUID, count > 0);

		m_animatorStoreButton.WakeAnimator();
	}

	private void UpdateNewState(string guid, bool owned)
	{
	}

	/// <summary>
	/// Fills one effect slot per modifier and hides the rest, so the modifier count must not exceed
	/// the slot count. With 2 modifiers and 4 slots, slots 0 and 1 are set and shown and slots 2
	/// and 3 are hidden.
	/// </summary>
	private void ShowBoostEffects()
	{
		var modifiers = m_boost.Modifiers();
		for (int i = 0; i < modifiers.Length; ++i)
		{
			m_boostEffects[i].SetEffect(modifiers[i]);
			m_boostEffects[i].gameObject.SetActive(true);
		}

		for (int i = modifiers.Length; i < m_boostEffects.Length; ++i)
		{
			m_boostEffects[i].gameObject.SetActive(false);
		}
	}

	public void SetEquipSelectState(bool isSelected)
	{
		m_isSelected = isSelected;
		m_animator.SetBool("IsSelected", m_isSelected);
	}

	/// <summary>
	/// Has no effect outside the equip popup; OnHighlighted fires only on the change to selected.
	/// </summary>
	public void ToggleEquipSelect()
	{
		if (m_isEquipState)
		{
			SetEquipSelectState(!m_isSelected);
			if (m_isSelected)
			{
				OnHighlighted?.Invoke(this);
			}
		}
	}

	/// <summary>
	/// Equipping or unequipping also clears the selection.
	/// </summary>
	public void TogggleEquipped(bool isEquipped)
	{
		SetEquipSelectState(false);
		m_animator.SetBool("IsEquipped", isEquipped);
	}

	public void Select()
	{
		if (OnSelect == null)
		{
			return;
		}

		OnSelect(this, m_boost.GUID);
	}

	public void OpenBuyMore()
	{
		// Raises InventoryChanged only when a notification was actually cleared.
		if (ZalnoviaSingleton<UINotificationManager>.Get.GuidHasNotification(m_boost.GUID))
		{
			ZalnoviaSingleton<UINotificationManager>.Get.ClearNotification(m_boost.GUID);
			EventRouter.Global.RouteEvent(F1EventCode.InventoryChanged);
		}

		ZalnoviaScreenManager.OpenPopup(PopupNames.BuyBoostPopup, new UIBuyBoostPopup.Data(m_boost.GUID, null, m_sendToStoreIfCantAfford));
	}

	/// <summary>
	/// Equipped means either local player car (index 0 or 1) carries this boost; a missing car
	/// counts as not equipped.
	/// </summary>
	private bool IsEquipped()
	{
		ClientCar car1 = Game.Race.Cars.GetLocalPlayerCar(0);
		ClientCar car2 = Game.Race.Cars.GetLocalPlayerCar(1);

		bool isEquippedCar1 = false;
		bool isEquippedCar2 = false;
		if (car1 != null)
		{
			isEquippedCar1 = car1.BoostGuid == m_boost.GUID;
		}

		if (car2 != null)
		{
			isEquippedCar2 = car2.BoostGuid == m_boost.GUID;
		}

		return isEquippedCar1 || isEquippedCar2;
	}
}
