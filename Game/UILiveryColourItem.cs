using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UILiveryColourItem : MonoBehaviour
{
	//expose the ui settings to be assigned within an editor
	[SerializeField] private CarLivery m_playerLivery;
	
	[SerializeField] private ZalnoviaImage m_colour;
	
	[SerializeField] private ZalnoviaAnimatedUI m_buttonAnimUI;
	
	private Action m_onSelect = null;
	
	private LiveryColourSettings m_settings;
	
	/// <summary>
	/// Selects which livery slot this item edits: 0 primary, 1 secondary, 2 tertiary. The default
	/// of -1 matches no slot, so it must be set before use.
	/// </summary>
	public int ColourIndex = -1;

	public void Setup(LiveryColourSettings settings, System.Action onSelect)
	{
		m_settings = settings;
		gameObject.name = settings.Material.name;
		m_colour.color = settings.UIColour;
		m_onSelect = onSelect;
	}
	
	/// <summary>
	/// Compares this item's colour against the one currently in its slot and fires Highlighted on
	/// first display, the HighLight trigger on later changes, otherwise Normal.
	/// </summary>
	public void SetColourAnimState(bool isInitialState = false)
	{
		LiveryColourSettings settings = null;
		switch (ColourIndex) {
			case 0:
				settings = m_playerLivery.ColourPrimary;
				break;
			case 1:
				settings = m_playerLivery.ColourSecondary;
				break;
			case 2:
				settings = m_playerLivery.ColourTertiary;
				break;
		}

		// An index outside 0 to 2 leaves settings null, so nothing is animated and an error is
		// logged.
		if (settings == null) {
			Debug.LogError($"Livery Colour Settings was not correctly set");
			return;
		}
		//Check if Menu Item Option should be highlighted 
		if (settings.Id == m_settings.Id) {
			if (isInitialState) {
				m_buttonAnimUI.SetTrigger(AnimationStrings.HighLighted);
				return;
			}
			
			m_buttonAnimUI.SetTrigger(AnimationStrings.HighLight);
		} else {
			m_buttonAnimUI.SetTrigger(AnimationStrings.Normal);
		}
	}
	public void Select()
	{
		// Range check for the switch below; without it an invalid index would fall through and
		// still invoke the callback.
		if (ColourIndex < 0 || ColourIndex > 2) {
			Debug.LogError($"Trying to select a colour with an invalid colour index: {ColourIndex}");
			return;
		}

		switch (ColourIndex) {
			case 0:
				this.m_playerLivery.ColourPrimary = this.m_settings;
				break;
			case 1:
				this.m_playerLivery.ColourSecondary = this.m_settings;
				break;
			case 2:
				this.m_playerLivery.ColourTertiary = this.m_settings;
				break;
		}

		// The callback runs after the slot is written, so listeners see the new colour.
		this?.m_onSelect?.Invoke();
	}
	
	private static class AnimationStrings
	{
		/// <summary>
		/// The item's unselected and not highlighted state
		/// </summary>
		public const string Normal = "Normal";

		/// <summary>
		/// The item's Pressed State
		/// </summary>
		public const string OnClick = "OnClick";
		
		/// <summary>
		/// The item's unselected and highlighted state
		/// </summary>
		public const string HighLight = "SeriesUnlock";
		
		/// <summary>
		/// The item's selected and highlighted state
		/// </summary>
		public const string HighLighted = "Highlighted";
		
		/// <summary>
		/// The item is locked state
		/// </summary>
		public const string Locked = "Locked";
		
		/// <summary>
		/// The item is being previewed in locked mode state
		/// </summary>
		public const string PurchasePreview = "PurchasePreview";
	}
}
