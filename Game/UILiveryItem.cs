using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UILiveryItem : MonoBehaviour
{
	//expose the ui settings to be assigned within an editor
	[SerializeField] private CarLivery m_playerLivery;
	
	[SerializeField] private ZalnoviaImage m_icon;

	[Header("DEBUG - REPLACE WITH ANIMATORS")]
	[SerializeField] private GameObject m_whenLocked;
	[SerializeField] private GameObject m_whenSelected;
	
	[SerializeField] private ZalnoviaAnimatedUI m_animatedUi;
	
	private LiverySettings m_settings;

	//callback for liverymenu to update state
	Action<LiverySettings> m_updateLiveryMenuState;

	/// <summary>
	/// Raised only after Decals has been assigned, and never for a locked item while the FTUE is
	/// running.
	/// </summary>
	[HideInInspector] public LiverySelectEvent OnSelect = new LiverySelectEvent();

	public void Setup(LiverySettings settings, Action<LiverySettings> updateLiveryMenustate)
	{
		m_settings = settings;
		m_updateLiveryMenuState = updateLiveryMenustate;
		gameObject.name = settings.name;
		m_icon.sprite = settings.Icon;
		// Removing before adding keeps repeated Setup calls from registering Refresh more than
		// once on the same livery.
		m_playerLivery.OnChange.RemoveListener(Refresh);
		m_playerLivery.OnChange.AddListener(Refresh);
		Refresh();
	}

	public void Refresh()
	{
		SetLiveryAnimState();
	}
	
	/// <summary>
	/// Unsubscribes so the livery's OnChange does not keep calling into a destroyed item.
	/// </summary>
	private void OnDestroy()
	{
		this.m_playerLivery.OnChange.RemoveListener(Refresh);
	}
	
	/// <summary>
	/// The selected item also pushes its settings to the menu preview; an unowned selection shows
	/// PurchasePreview before any highlight check, so a locked item is never shown as highlighted.
	/// </summary>
	public void SetLiveryAnimState(bool isInitialState = false)
	{
		//Check if Menu Item Option should be highlighted 
		if (m_playerLivery.Decals.Id == m_settings.Id) {
			//update the static preview for the selected livery (D-MP-1060)
			this.m_updateLiveryMenuState.Invoke(this.m_settings);
			
			//Check if it's not an unlocked item
			if (!m_settings.IsOwned) {
				m_animatedUi.SetTrigger(AnimationStrings.PurchasePreview);
				return;
			}
			
			if (isInitialState) {
				m_animatedUi.SetTrigger(AnimationStrings.HighLighted);
				return;
			}
			
			m_animatedUi.SetTrigger(AnimationStrings.HighLight);
		} else {
			// Unselected items show Locked or Normal depending only on ownership.
			if (!m_settings.IsOwned) {
				m_animatedUi.SetTrigger(AnimationStrings.Locked);
			} else {
				m_animatedUi.SetTrigger(AnimationStrings.Normal);
			}
		}
	}

	public void Select()
	{
		var ftueRunning = Game.FTUE.IsFtueRunning;
		// During the FTUE a locked item ignores the press entirely: no assignment and no event.
		if (ftueRunning) {
			if (!m_settings.IsOwned) {
				//disable the locked items from freely being selected whilst ftue is active
				return;
			}
		}

		// Assigning Decals is expected to raise OnChange, which refreshes every subscribed item's
		// animation state.
		m_playerLivery.Decals = m_settings;

		OnSelect?.Invoke(m_settings);
	}

	public class LiverySelectEvent : UnityEvent<LiverySettings>
	{
	}
	
	public static class AnimationStrings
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
