/*
 * Fills one boost effect row from a modifier: a localized name plus tier, or a whole percentage
 * when showPercent is set. It also sets an icon and a tier background from the palette, and skips
 * any element that is not assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIBoostEffect : MonoBehaviour 
{
	[SerializeField]
	private ZalnoviaText	m_effectName;
	[SerializeField]
	private ZalnoviaImage	m_effectIcon;
	[SerializeField]
	private ZalnoviaImage	m_effectBackground;

	public void SetEffect(BoostModifier modifier, bool showPercent = false)
	{
		if (m_effectName != null)
		{
			if (showPercent)
			{
				// A modifier value of 0.25 is shown as "25%".
				m_effectName.text = string.Format("{0}%", Mathf.RoundToInt(modifier.Value * 100));
			}
			else
			{
				m_effectName.text = Game.Localise(modifier.NameLocalisationKey) + " " + modifier.TierDisplayName;
			}
		}

		if (m_effectIcon != null)
		{
			m_effectIcon.sprite = Game.Palette.GetBoostEffect(modifier);
		}

		if(m_effectBackground != null)
		{
			m_effectBackground.sprite = Game.Palette.GetBoostTier(modifier);
		}
	}
}
