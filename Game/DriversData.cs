/*
 * Holds one driver row: identity (name, tag name, id, icon), level, rarity, series, six skill
 * ratings and upgrade costs. ExtractDriverStats copies the skill ratings and costs into a
 * DriverStats, and ExtractCardData copies the identity into a DriverExportData with driver card
 * type 1. The two methods are independent of each other, and both read through the public
 * properties, so values set on those properties are what gets exported.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Assertions;

[System.Serializable]
public class DriversData
{
	[SerializeField]
	private string name;
	[SerializeField]
	private string tagname;
	[SerializeField]
	private string guid;
	[SerializeField]
	private int level;
	[SerializeField]
	private int overtaking;
	[SerializeField]
	private int blocking;
	[SerializeField]
	private int smoothness;
	[SerializeField]
	private int fueluse;
	[SerializeField]
	private int tyreuse;
	[SerializeField]
	private int wetweatherability;
	[SerializeField]
	private int cardstoupgrade;
	[SerializeField]
	private int series;
	/// <summary>
	/// Rarity is kept as the enum here and becomes its integer value only in ExtractCardData.
	/// </summary>
	[SerializeField]
	private Rarity rarity;
	[SerializeField]
	private int coinstoupgrade;
	[SerializeField]
	private string icon;

    public string Name { get { return name; } set { this.name = value; } }
    public string Tagname { get { return tagname; } set { this.tagname = value; } }
    public string Guid { get { return guid; } set { this.guid = value; } }
    public int Level { get { return level; } set { this.level = value; } }


    public int Overtaking { get { return overtaking; } set { this.overtaking = value; } }
    public int Blocking { get { return blocking; } set { this.blocking = value; } }
    public int Smoothness { get { return smoothness; } set { this.smoothness = value; } }
    public int Fueluse { get { return fueluse; } set { this.fueluse = value; } }
    public int Tyreuse { get { return tyreuse; } set { this.tyreuse = value; } }
    public int Wetweatherability { get { return wetweatherability; } set { this.wetweatherability = value; } }
    public int Cardstoupgrade { get { return cardstoupgrade; } set { this.cardstoupgrade = value; } }
    public int Series { get { return series; } set { this.series = value; } }
    public Rarity RARITY { get { return rarity; } set { this.rarity = value; } }
    public int Coinstoupgrade { get { return coinstoupgrade; } set { this.coinstoupgrade = value; } }
    public string Icon { get { return icon; } set { this.icon = value; } }


    /// <summary>
    /// Field names change on the way out: Fueluse becomes fuelUse, Cardstoupgrade becomes
    /// cardsToUpgrade and Coinstoupgrade becomes softCurrencyToUpgrade. Name, Guid, Level, Series,
    /// rarity and icon are not copied.
    /// </summary>
    public DriverStats ExtractDriverStats()
    {
        DriverStats statsresult = new DriverStats();

        statsresult.overtaking = Overtaking;
        statsresult.blocking = Blocking;
        statsresult.smoothness = Smoothness;
        statsresult.fuelUse = Fueluse;
        statsresult.tyreUse = Tyreuse;
        statsresult.wetWeatherability = Wetweatherability;
        statsresult.cardsToUpgrade = Cardstoupgrade;
        statsresult.softCurrencyToUpgrade = Coinstoupgrade;

        return statsresult;
    }

    /// <summary>
    /// Value 1 separates driver cards from car-part cards, which use 0.
    /// </summary>
    const int k_driversCardType = 1;

    /// <summary>
    /// Unlike the car-part card, this one also carries the icon and has no part type.
    /// </summary>
    public DriverExportData ExtractCardData()
    {
        DriverExportData result = new DriverExportData
        {
            id = Guid,
            name = Name,
            rarity = (int)RARITY,
            series = this.Series,
            cardType = k_driversCardType,
			icon = Icon
        };
        return result;
    }
}
