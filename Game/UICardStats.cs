/*
 * Fills a column of UICardStat rows with the stats of a driver or component card, optionally set
 * against a second card, plus a pit-stop panel for components. The rows are the UICardStat
 * children found in Awake, in hierarchy order. Restart hides them and resets m_currentIndex; each
 * ShowStat call then fills the next row, names it and advances the index, so the order of the
 * calls decides which row shows which stat. Show and ShowOwned choose the driver or component path
 * from T, and ShowOwned first swaps each card for its version at the player's recorded level.
 * m_viewType chooses Compare or SideBySide for paired values.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class UICardStats : MonoBehaviour
{
	private enum EViewType
	{
		ShowDelta,
		ValueByValue
	}

	[SerializeField]
	private EViewType m_viewType;

	[SerializeField]
	[Header("Pit Stop Time")]
	private GameObject m_pitStop;

	[SerializeField]
	private UICardStat m_pitStopStat;

	[SerializeField]
	private ZalnoviaSlider m_pitStopCurrent;

	[SerializeField]
	private ZalnoviaTextPro m_pitStopCurrentTime;

	[SerializeField]
	private ZalnoviaSlider m_pitStopDelta;

	[SerializeField]
	private ZalnoviaImage m_pitStopDeltaImage;

	[SerializeField]
	private ZalnoviaTextPro m_pitStopDeltaTime;

	[SerializeField]
	private ZalnoviaText[] m_timestamps;

	/// <summary>
	/// Rows filled in order by ShowStat; m_currentIndex is the next free row.
	/// </summary>
	private UICardStat[] m_stats;

	private int m_currentIndex;

	private bool m_showComparisonValues;

	private bool m_useUpgradeColour;

	private void Awake()
	{
		m_stats = base.gameObject.GetComponentsInChildren<UICardStat>(includeInactive: true);
		if (m_stats.Length > 0)
		{
			// The first row's upgrade-colour setting also decides the colour of the pit-stop
			// delta.
			m_useUpgradeColour = m_stats[0].UseUpgradeColour;
		}
		// Labels the pit-stop scale from the maximum time down to zero. With 3 labels and a 10
		// second maximum, i = 0, 1, 2 give fractions 1, 0.5 and 0, and the texts "10.0s", "5.0s"
		// and "0.0s".
		if (m_timestamps != null)
		{
			float maxPitStopTime = F1GameRules.Rules.MaxPitStopTime;
			for (int i = 0; i < m_timestamps.Length; i++)
			{
				float fraction = 1f - (float)i * (1f / (float)(m_timestamps.Length - 1));
				m_timestamps[i].text = (fraction * maxPitStopTime).ToString("0.0s");
			}
		}
	}

	/// <summary>
	/// Dispatches on T itself, not on the runtime type of the arguments, so T must be exactly
	/// DriverCard or ComponentCard. Any other T logs an error.
	/// </summary>
	public void Show<T>(T equipped, T comparison = null, bool showComparisonValues = false) where T : Card
	{
		m_showComparisonValues = showComparisonValues;
		if (typeof(T) == typeof(DriverCard))
		{
			ShowDriver(equipped as DriverCard, comparison as DriverCard);
		}
		else if (typeof(T) == typeof(ComponentCard))
		{
			ShowComponent(equipped as ComponentCard, comparison as ComponentCard);
		}
		else
		{
			Debug.LogError("Invalid card type passed to UICardStats: " + typeof(T), this);
		}
	}

	/// <summary>
	/// Looks each non-null card up again at the level recorded for the player, then dispatches as
	/// Show does. An unmatched T does nothing here.
	/// </summary>
	public void ShowOwned<T>(T equipped, T comparison = null, bool showComparisonValues = false) where T : Card
	{
		m_showComparisonValues = showComparisonValues;
		Card equippedCard = equipped;
		if (equipped != null)
		{
			int equippedLevel = Game.CardManager.GetCardRecordLevel(equipped.GUID);
			equippedCard = Game.CardManager.GetCard(equipped.GUID, equippedLevel);
		}
		Card comparisonCard = comparison;
		if (comparison != null)
		{
			int comparisonLevel = Game.CardManager.GetCardRecordLevel(comparison.GUID);
			comparisonCard = Game.CardManager.GetCard(comparison.GUID, comparisonLevel);
		}
		if (typeof(T) == typeof(DriverCard))
		{
			ShowDriver(equippedCard as DriverCard, comparisonCard as DriverCard);
		}
		else if (typeof(T) == typeof(ComponentCard))
		{
			ShowComponent(equippedCard as ComponentCard, comparisonCard as ComponentCard);
		}
	}

	private void ShowDriver(DriverCard equippedDriver, DriverCard comparisonDriver)
	{
		// A missing driver or a test driver contributes zero to every stat.
		DriverCard comparisonOrEquipped = comparisonDriver ?? equippedDriver;
		Restart();
		int? equippedOvertaking = (equippedDriver != null && !equippedDriver.IsTestDriver) ? new int?(equippedDriver.Overtaking) : 0;
		int? equippedBlocking = (equippedDriver != null && !equippedDriver.IsTestDriver) ? new int?(equippedDriver.Blocking) : 0;
		int? equippedSmoothness = (equippedDriver != null && !equippedDriver.IsTestDriver) ? new int?(equippedDriver.Smoothness) : 0;
		int? equippedFuelUse = (equippedDriver != null && !equippedDriver.IsTestDriver) ? new int?(equippedDriver.FuelUse) : 0;
		int? equippedTyreUse = (equippedDriver != null && !equippedDriver.IsTestDriver) ? new int?(equippedDriver.TyreUse) : 0;
		int? equippedWetnessAbility = (equippedDriver != null && !equippedDriver.IsTestDriver) ? new int?(equippedDriver.WetnessAbility) : 0;
		// Comparison stats are read from comparisonOrEquipped, which is the comparison driver
		// whenever these conditions hold.
		int? comparisonOvertaking = (comparisonDriver != null && !comparisonDriver.IsTestDriver) ? new int?(comparisonOrEquipped.Overtaking) : 0;
		int? comparisonBlocking = (comparisonDriver != null && !comparisonDriver.IsTestDriver) ? new int?(comparisonOrEquipped.Blocking) : 0;
		int? comparisonSmoothness = (comparisonDriver != null && !comparisonDriver.IsTestDriver) ? new int?(comparisonOrEquipped.Smoothness) : 0;
		int? comparisonFuelUse = (comparisonDriver != null && !comparisonDriver.IsTestDriver) ? new int?(comparisonOrEquipped.FuelUse) : 0;
		int? comparisonTyreUse = (comparisonDriver != null && !comparisonDriver.IsTestDriver) ? new int?(comparisonOrEquipped.TyreUse) : 0;
		int? comparisonWetnessAbility = (comparisonDriver != null && !comparisonDriver.IsTestDriver) ? new int?(comparisonOrEquipped.WetnessAbility) : 0;
		// Six rows fill in a fixed order: overtaking, blocking, smoothness, fuel use, tyre use and
		// wet weather. With a comparison driver, each row pairs the equipped value with the
		// comparison value. Without one, only equipped values show. With no equipped driver, the
		// rows are only named and shown.
		if (equippedDriver != null)
		{
			if (comparisonDriver != null)
			{
				ShowStat(LocalisationKeys.CARD_STAT_OVERTAKING, equippedOvertaking.Value, comparisonOvertaking);
				ShowStat(LocalisationKeys.CARD_STAT_BLOCKING, equippedBlocking.Value, comparisonBlocking);
				ShowStat(LocalisationKeys.CARD_STAT_SMOOTHNESS, equippedSmoothness.Value, comparisonSmoothness);
				ShowStat(LocalisationKeys.CARD_STAT_FUEL_USE, equippedFuelUse.Value, comparisonFuelUse);
				ShowStat(LocalisationKeys.CARD_STAT_TYRE_USE, equippedTyreUse.Value, comparisonTyreUse);
				ShowStat(LocalisationKeys.CARD_STAT_WET_WEATHER, equippedWetnessAbility.Value, comparisonWetnessAbility);
			}
			else
			{
				ShowStat(LocalisationKeys.CARD_STAT_OVERTAKING, equippedOvertaking.Value);
				ShowStat(LocalisationKeys.CARD_STAT_BLOCKING, equippedBlocking.Value);
				ShowStat(LocalisationKeys.CARD_STAT_SMOOTHNESS, equippedSmoothness.Value);
				ShowStat(LocalisationKeys.CARD_STAT_FUEL_USE, equippedFuelUse.Value);
				ShowStat(LocalisationKeys.CARD_STAT_TYRE_USE, equippedTyreUse.Value);
				ShowStat(LocalisationKeys.CARD_STAT_WET_WEATHER, equippedWetnessAbility.Value);
			}
		}
		else
		{
			ShowStat(LocalisationKeys.CARD_STAT_OVERTAKING);
			ShowStat(LocalisationKeys.CARD_STAT_BLOCKING);
			ShowStat(LocalisationKeys.CARD_STAT_SMOOTHNESS);
			ShowStat(LocalisationKeys.CARD_STAT_FUEL_USE);
			ShowStat(LocalisationKeys.CARD_STAT_TYRE_USE);
			ShowStat(LocalisationKeys.CARD_STAT_WET_WEATHER);
		}
	}

	private void ShowComponent(ComponentCard equippedComponent, ComponentCard comparisonComponent)
	{
		ComponentCard comparisonOrEquipped = comparisonComponent ?? equippedComponent;
		Restart();
		if (equippedComponent != null)
		{
			// With a comparison card, the work passes to CompareComponentStats, which restarts the
			// rows again and turns comparison values on.
			if (comparisonComponent != null)
			{
				CompareComponentStats(equippedComponent.Power, comparisonOrEquipped.Power, equippedComponent.Aero, comparisonOrEquipped.Aero, equippedComponent.Grip, comparisonOrEquipped.Grip, equippedComponent.Reliability, comparisonOrEquipped.Reliability, equippedComponent.PitStopTime, comparisonOrEquipped.PitStopTime);
				return;
			}
			// Fills four stat rows and then the pit-stop panel. Without an equipped component, the
			// rows and panel are shown with no values set.
			ShowStat(LocalisationKeys.CARD_STAT_POWER, equippedComponent.Power);
			ShowStat(LocalisationKeys.CARD_STAT_AERO, equippedComponent.Aero);
			ShowStat(LocalisationKeys.CARD_STAT_GRIP, equippedComponent.Grip);
			ShowStat(LocalisationKeys.CARD_STAT_RELIABILITY, equippedComponent.Reliability);
			ShowPitStop(equippedComponent.PitStopTime);
		}
		else
		{
			ShowStat(LocalisationKeys.CARD_STAT_POWER);
			ShowStat(LocalisationKeys.CARD_STAT_AERO);
			ShowStat(LocalisationKeys.CARD_STAT_GRIP);
			ShowStat(LocalisationKeys.CARD_STAT_RELIABILITY);
			ShowPitStop();
		}
	}

	/// <summary>
	/// A values come from the first card and B values from the second. Setting
	/// m_showComparisonValues makes Compare put each B value on the stat bar. The flag stays set
	/// for later calls until Show or ShowOwned resets it.
	/// </summary>
	public void CompareComponentStats(int powerA, int powerB, int aeroA, int aeroB, int gripA, int gripB, int reliabilityA, int reliablityB, float pitStopTimeA, float pitStopTimeB)
	{
		m_showComparisonValues = true;
		Restart();
		ShowStat(LocalisationKeys.CARD_STAT_POWER, powerA, powerB);
		ShowStat(LocalisationKeys.CARD_STAT_AERO, aeroA, aeroB);
		ShowStat(LocalisationKeys.CARD_STAT_GRIP, gripA, gripB);
		ShowStat(LocalisationKeys.CARD_STAT_RELIABILITY, reliabilityA, reliablityB);
		ShowPitStop(pitStopTimeA, pitStopTimeB);
	}

	/// <summary>
	/// Hides every row and the pit-stop panel, so a new fill starts from row 0 with nothing left
	/// over from the previous card.
	/// </summary>
	private void Restart()
	{
		m_currentIndex = 0;
		for (int i = 0; i < m_stats.Length; i++)
		{
			Hide(i);
		}
	}

	/// <summary>
	/// Fills the current row's values, then the key-only overload names the row, shows it and
	/// advances. With no comparison it uses ShowEquipped. In ShowDelta view, Compare gets
	/// equippedValue as the selected value and the comparison as the equipped one, so power 60
	/// against 50 shows "+10". In ValueByValue view, SideBySide puts equippedValue on the left.
	/// Past the last row it logs and skips.
	/// </summary>
	private void ShowStat(LocalisationKeys attributeKey, int equippedValue, int? comparisonValue = null)
	{
		if (m_currentIndex >= m_stats.Length)
		{
			Debug.LogError("[UICardSlots] - Index '" + m_currentIndex + " is out of bounds.");
			return;
		}
		if (!comparisonValue.HasValue)
		{
			m_stats[m_currentIndex].ShowEquipped(equippedValue);
		}
		else if (m_viewType == EViewType.ShowDelta)
		{
			m_stats[m_currentIndex].Compare(equippedValue, comparisonValue.Value, m_showComparisonValues);
		}
		else
		{
			m_stats[m_currentIndex].SideBySide(equippedValue, comparisonValue.Value);
		}
		ShowStat(attributeKey);
	}

	/// <summary>
	/// Does nothing without a pit-stop panel. The sliders run reversed, so a shorter time fills
	/// more: with a 10 s maximum and a 3 s loadout time, the current slider is 0.7. delta is
	/// equipped minus comparison, so equipped 2.5 against comparison 3.0 gives -0.5, a delta slider
	/// of 1 - 2.5/10 = 0.75 and the text "-0.5s". The delta parts show only when a comparison
	/// exists and delta is not near zero.
	/// </summary>
	private void ShowPitStop(float equippedValue, float? comparisonValue = null)
	{
		if (!(m_pitStop == null))
		{
			float pitStopTime = Game.SeriesList.CurrentSeries.PlayerLoadout.PitStopTime;
			float maxPitStopTime = F1GameRules.Rules.MaxPitStopTime;
			float delta = (!comparisonValue.HasValue) ? 0f : (equippedValue - comparisonValue.Value);
			bool hasDelta = !Mathf.Approximately(delta, 0f);
			m_pitStop.SetActive(value: true);
			m_pitStopCurrent.value = 1f - pitStopTime / maxPitStopTime;
			m_pitStopCurrentTime.text = pitStopTime.ToString("#.##s");
			// The optional pit-stop row shows the two raw times side by side.
			if (m_pitStopStat != null && comparisonValue.HasValue)
			{
				m_pitStopStat.SideBySide(equippedValue, comparisonValue.Value);
			}
			if (comparisonValue.HasValue && hasDelta)
			{
				// The colour comes from the palette's comparison of the two times, with grey
				// passed in. The upgrade colour replaces it when that setting is on.
				Color color = Game.Palette.GetComparisonColor(comparisonValue.Value, equippedValue, Color.grey);
				if (m_useUpgradeColour)
				{
					color = Game.Palette.UpgradeCardComparison;
				}
				m_pitStopDelta.gameObject.SetActive(value: true);
				m_pitStopDeltaTime.gameObject.SetActive(value: true);
				m_pitStopDelta.value = 1f - (pitStopTime + delta) / maxPitStopTime;
				m_pitStopDeltaImage.color = color;
				m_pitStopDeltaTime.text = delta.ToString("+0.##s;-0.##s");
				m_pitStopDeltaTime.color = color;
			}
			else
			{
				m_pitStopDelta.gameObject.SetActive(value: false);
				m_pitStopDeltaTime.gameObject.SetActive(value: false);
			}
		}
	}

	/// <summary>
	/// Labels the current row with the localised attribute name, activates it if needed and moves
	/// to the next row. This is the only place m_currentIndex advances.
	/// </summary>
	private void ShowStat(LocalisationKeys attributeKey)
	{
		if (m_currentIndex >= m_stats.Length)
		{
			Debug.LogError("[UICardSlots] - Index '" + m_currentIndex + " is out of bounds.");
			return;
		}
		m_stats[m_currentIndex].Name = ZalnoviaText.Localise(attributeKey);
		if (!m_stats[m_currentIndex].isActiveAndEnabled)
		{
			m_stats[m_currentIndex].gameObject.SetActive(value: true);
		}
		m_currentIndex++;
	}

	/// <summary>
	/// Only reveals the panel; its sliders and labels keep whatever the last call with values set.
	/// </summary>
	private void ShowPitStop()
	{
		if (m_pitStop != null)
		{
			m_pitStop.SetActive(value: true);
		}
	}

	/// <summary>
	/// Indexes past the row count are ignored. The pit-stop panel is hidden on every call, not only
	/// for one row.
	/// </summary>
	private void Hide(int index)
	{
		if (index >= m_stats.Length)
		{
			return;
		}
		if (m_stats[index].isActiveAndEnabled)
		{
			m_stats[index].gameObject.SetActive(value: false);
		}
		if (m_pitStop != null)
		{
			m_pitStop.SetActive(value: false);
		}
	}
}
