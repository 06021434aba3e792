/*
 * Holds per-division configuration read from a ResponseHelper. DivisionPrizeData carries the
 * index, name, icon, crate names and slot counts, and DivisionData adds a version and a card drop
 * multiplier. DivisionData's constructor runs the base constructor first, then reads its two extra
 * keys from the same helper. ApplyDivisionPrizeData later overwrites only the inherited prize
 * fields from another DivisionPrizeData, so the version and multiplier keep their values.
 * Divisions is a ScriptableObject asset that stores the DivisionData array.
 */
using System;
using UnityEngine;

[Serializable]
public class DivisionPrizeData
{
	[SerializeField]
	protected int m_index;
	public int Index { get { return m_index; } }

	[SerializeField]
	protected Division m_divisionID;
	public Division DivisionID { get { return m_divisionID; } }

	[SerializeField]
	protected string m_name;
	public string Name { get { return m_name; } }

	[SerializeField]
	protected string m_icon;
	/// <summary>
	/// Icon is the only property of this class with a public setter, so outside code can swap the
	/// icon after construction.
	/// </summary>
	public string Icon { get { return m_icon; } set { m_icon = value; } }

	[SerializeField]
	protected int m_promotionSlots;
	public int PromotionSlots { get { return m_promotionSlots; } }

	[SerializeField]
	protected int m_relegationSlots;
	public int RelegationSlots { get { return m_relegationSlots; } }

	[SerializeField]
	protected int m_rewardSlots;
	public int RewardSlots { get { return m_rewardSlots; } }

	[SerializeField]
	protected string m_firstPlaceCrate;
	public string FirstPlaceCrate { get { return m_firstPlaceCrate; } }

	[SerializeField]
	protected string m_secondPlaceCrate;
	public string SecondPlaceCrate { get { return m_secondPlaceCrate; } }

	[SerializeField]
	protected string m_thirdPlaceCrate;
	public string ThirdPlaceCrate { get { return m_thirdPlaceCrate; } }

	[SerializeField]
	protected string m_defaultRewardCrate;
	public string DefaultRewardCrate { get { return m_defaultRewardCrate; } }

	public DivisionPrizeData(ResponseHelper divisionHelper)
	{
		//Division Prize Data
		m_index = divisionHelper.GetInt("index", 0);
		// The division ID is a plain cast of the index, and C# does not check enum casts, so an
		// index of 7 yields (Division)7 whether or not that member is declared.
		m_divisionID = (Division)m_index;
		m_name = divisionHelper.GetString("name", string.Empty);
		m_icon = divisionHelper.GetString("icon", string.Empty);
		m_firstPlaceCrate = divisionHelper.GetString("firstPlaceCrate", string.Empty);
		m_secondPlaceCrate = divisionHelper.GetString("secondPlaceCrate", string.Empty);
		m_thirdPlaceCrate = divisionHelper.GetString("thirdPlaceCrate", string.Empty);
		// From here the keys differ from the field names: the default crate comes from
		// rewardBracketCrate, reward slots from rewardBracketSize, and promotion and relegation
		// slots from promotionThreshold and demotionThreshold.
		m_defaultRewardCrate = divisionHelper.GetString("rewardBracketCrate", string.Empty);
		m_rewardSlots = divisionHelper.GetInt("rewardBracketSize", 0);
		m_promotionSlots = divisionHelper.GetInt("promotionThreshold", 0);
		m_relegationSlots = divisionHelper.GetInt("demotionThreshold", 0);

	}
}

[Serializable]
public class DivisionData : DivisionPrizeData
{
	[SerializeField]
	private int m_version;
	public int Version { get { return m_version; } set { m_version = value; } }

	[SerializeField]
	private float m_cardDropMultiplier;
	public float CardDropMultiplier { get { return m_cardDropMultiplier; } set { m_cardDropMultiplier = value; } }


	public DivisionData(ResponseHelper divisionHelper) : base(divisionHelper)
	{
		//Division Data
		m_version = divisionHelper.GetInt("version", 0);
		m_cardDropMultiplier = divisionHelper.GetFloat("bonusCardMultiplier", 0.0f);
	}

	/// <summary>
	/// Copies every prize field from data, taking Index and DivisionID as data holds them rather
	/// than recasting, while Version and CardDropMultiplier stay as they are; data is read
	/// directly, so it must not be null.
	/// </summary>
	public void ApplyDivisionPrizeData(DivisionPrizeData data)
	{
		m_index = data.Index;
		m_divisionID = data.DivisionID;
		m_name = data.Name;
		m_icon = data.Icon;
		m_firstPlaceCrate = data.FirstPlaceCrate;
		m_secondPlaceCrate = data.SecondPlaceCrate;
		m_thirdPlaceCrate = data.ThirdPlaceCrate;
		m_defaultRewardCrate = data.DefaultRewardCrate;
		m_rewardSlots = data.RewardSlots;
		m_promotionSlots = data.PromotionSlots;
		m_relegationSlots = data.RelegationSlots;
	}
}

[Serializable]
public class Divisions : ScriptableObject
{
	public DivisionData[] dataArray;

	void OnEnable()
	{
		// An empty array replaces null so code reading dataArray can loop without a null check; an
		// existing array is kept.
		if (dataArray == null)
		{
			dataArray = new DivisionData[0];
		}
	}
}
