/*
 * Draws one card attribute as a number and two fill bars on the 0 to 100 scale. The stat bar shows
 * the base value, and the delta bar shows the gap to another value, coloured by direction.
 * ShowEquipped shows a single value, Compare shows the difference between a selected and an
 * equipped value, and SideBySide shows two values at once. Compare and SideBySide also set
 * DidChange when the two values differ.
 */
using UnityEngine;

public class UICardStat : MonoBehaviour
{
	/// <summary>
	/// Stats are drawn on a fixed 0 to 100 scale.
	/// </summary>
	private const float kMakAttrValue = 100f;

	[SerializeField]
	private bool m_useCardUpgradeColour;

	[SerializeField]
	[Tooltip("Not Required")]
	private ZalnoviaText m_attributeNameLabel;

	[SerializeField]
	private Color m_equippedColor;

	[SerializeField]
	[Header("Stat")]
	private ZalnoviaTextPro m_statLabel;

	[SerializeField]
	private FillBar m_statbar;

	[SerializeField]
	[Header("Delta")]
	private ZalnoviaTextPro m_deltaLabel;

	[SerializeField]
	private FillBar m_deltabar;

	private AnimatedNumber m_animatedNumber;

	public FillBar StatFillBar => m_statbar;

	public FillBar DeltaFillBar => m_deltabar;

	public bool UseUpgradeColour => m_useCardUpgradeColour;

	public bool DidChange { get; set; }

	private void Awake()
	{
		// The optional AnimatedNumber sits on the delta label; it stays null when there is no
		// delta label.
		m_animatedNumber = (m_deltaLabel != null) ? m_deltaLabel.GetComponent<AnimatedNumber>() : null;
	}

	public string Name
	{
		set
		{
			if (m_attributeNameLabel != null)
			{
				m_attributeNameLabel.text = value;
			}
		}
	}

	/// <summary>
	/// Skips any missing part. The delta bar collapses to the current total and the delta label is
	/// hidden, so only the single value shows.
	/// </summary>
	public void ShowEquipped(int currentTotal)
	{
		if (m_statbar != null)
		{
			m_statbar.ShowDelta(0f, kMakAttrValue, 0f, currentTotal);
		}
		if (m_statLabel != null)
		{
			m_statLabel.text = "<mspace=2.8em>" + currentTotal;
		}
		if (m_deltabar != null)
		{
			m_deltabar.ShowDelta(0f, kMakAttrValue, currentTotal, currentTotal);
			m_deltabar.Color = m_equippedColor;
		}
		if (m_deltaLabel != null)
		{
			m_deltaLabel.text = string.Empty;
			m_deltaLabel.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Unlike ShowEquipped, this needs the stat bar, stat label, delta label and delta bar all
	/// assigned. delta is selected minus equipped. Selected 70 and equipped 55 give a bar from 55
	/// to 70, the label "+15" and the positive colour. Selected 40 and equipped 55 give a bar from
	/// 40 to 55 and "-15" (ToString adds the minus) in the negative colour. Equal values give an
	/// empty bar and "-".
	/// </summary>
	public void Compare(float selected, float equipped, bool showComparisonValues = false)
	{
		m_statbar.ShowDelta(0f, kMakAttrValue, 0f, showComparisonValues ? equipped : selected);
		// The stat bar and label show the equipped value when showComparisonValues is set, and the
		// selected value otherwise.
		m_statLabel.text = ((!showComparisonValues) ? selected.ToString() : equipped.ToString());
		m_deltaLabel.gameObject.SetActive(value: true);
		float delta = selected - equipped;
		Color color = Color.white;
		DidChange = !Mathf.Approximately(delta, 0f);
		if (delta > 0f)
		{
			m_deltabar.ShowDelta(0f, kMakAttrValue, equipped, selected);
			m_deltaLabel.text = "<mspace=2.8em>+" + delta;
			color = Game.Palette.CompareDeltaPositive;
		}
		else if (delta < 0f)
		{
			m_deltabar.ShowDelta(0f, kMakAttrValue, selected, equipped);
			m_deltaLabel.text = delta.ToString();
			color = Game.Palette.CompareDeltaNegative;
		}
		else
		{
			m_deltabar.ShowDelta(0f, 0f, 0f, 0f);
			m_deltaLabel.text = "-";
			color = Game.Palette.CompareDeltaSame;
		}
		if (m_animatedNumber != null)
		{
			m_animatedNumber.SetStartEnd(delta, delta);
		}
		// The upgrade colour replaces whichever direction colour was picked above.
		if (m_useCardUpgradeColour)
		{
			color = Game.Palette.UpgradeCardComparison;
		}
		m_deltabar.Color = color;
		m_deltaLabel.color = color;
	}

	/// <summary>
	/// The stat bar and stat label show right, and the delta label shows left. Here delta is left
	/// minus right, and the delta bar spans between the two values. Only the two labels must be
	/// assigned; both bars are optional.
	/// </summary>
	public void SideBySide(float left, float right)
	{
		if (m_statbar != null)
		{
			m_statbar.ShowDelta(0f, kMakAttrValue, 0f, right);
		}
		m_statLabel.text = right.ToString();
		m_deltaLabel.text = left.ToString();
		m_deltaLabel.gameObject.SetActive(value: true);
		if (m_animatedNumber != null)
		{
			m_animatedNumber.SetStartEnd(right, left);
		}
		float delta = left - right;
		Color color = Game.Palette.CompareDeltaSame;
		DidChange = !Mathf.Approximately(delta, 0f);
		if (delta > 0f)
		{
			if (m_deltabar != null)
			{
				m_deltabar.ShowDelta(0f, kMakAttrValue, right, left);
			}
			color = Game.Palette.CompareDeltaPositive;
		}
		else if (delta < 0f)
		{
			if (m_deltabar != null)
			{
				m_deltabar.ShowDelta(0f, kMakAttrValue, left, right);
			}
			color = Game.Palette.CompareDeltaNegative;
		}
		else if (m_deltabar != null)
		{
			m_deltabar.ShowDelta(0f, kMakAttrValue, right, right);
		}
		if (m_useCardUpgradeColour)
		{
			color = Game.Palette.UpgradeCardComparison;
		}
		if (m_deltabar != null)
		{
			m_deltabar.Color = color;
		}
		m_deltaLabel.color = color;
	}
}
