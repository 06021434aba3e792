using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UILiveryPresetItem : MonoBehaviour
{
	//expose the ui settings to be assigned within an editor
	[SerializeField] private CarLivery m_playerLivery;
	
	[SerializeField] private ZalnoviaImage m_primary;

	[SerializeField] private ZalnoviaImage m_secondary;
	
	[SerializeField] private ZalnoviaImage m_tertiary;

	[SerializeField] private ZalnoviaAnimatedUI m_animatedUi;
	
	private Action m_onSelectPreset;
	
	private LiveryColourPreset m_preset;
	
	public void Setup(LiveryColourPreset settings, System.Action onSelectPreset)
	{
		m_preset = settings;
		gameObject.name = settings.name;
		m_primary.color = settings.Primary.UIColour;
		m_secondary.color = settings.Secondary.UIColour;
		m_tertiary.color = settings.Tertiary.UIColour;
		m_onSelectPreset = onSelectPreset;
	}

	/// <summary>
	/// A preset counts as current only when all three slot ids match; matching one or two slots
	/// gives Normal.
	/// </summary>
	public void SetPresetAnimState(bool isInitialState = false)
	{
		// Skips items whose Setup has not yet run, since m_preset would be null.
		if (m_preset == null) {
			return;
		}
		//Check if Menu Item Option should be highlighted 
		if (m_playerLivery.ColourPrimary.Id == m_preset.Primary.Id && m_playerLivery.ColourSecondary.Id == m_preset.Secondary.Id && m_playerLivery.ColourTertiary.Id == m_preset.Tertiary.Id) {
			if (isInitialState) {
				m_animatedUi.SetTrigger(AnimationStrings.HighLighted);
				return;
			}
			
			m_animatedUi.SetTrigger(AnimationStrings.HighLight);
		} else {
			m_animatedUi.SetTrigger(AnimationStrings.Normal);
		}
	}

	public void Select()
	{
		Debug.Log($"selected preset: {this.m_preset.name}");
		// Sets all three slots together from the preset before the callback runs.
		this.m_playerLivery.SetPresetColours(m_preset);
		// The callback runs after the colours change so the menu can refresh the item states.
		this?.m_onSelectPreset?.Invoke();
	}
	
	private static class AnimationStrings
	{
		/// <summary>
		/// The item's unselected and not highlighted state
		/// </summary>
		public const string Normal = "Normal";
		
		/// <summary>
		/// The item's unselected and highlighted state
		/// </summary>
		public const string HighLight = "SeriesUnlock";
		
		/// <summary>
		/// The item's selected and highlighted state
		/// </summary>
		public const string HighLighted = "Highlighted";
	}
}
