/*
 * Represents one row of car-part data, a part at one level with its upgrade costs and stats, and
 * splits it into two export shapes. ExtractCardData gives the per-part identity card and
 * ExtractComponentStats gives the per-level numbers. CarComponentList.Export calls the first once
 * per distinct Guid and the second for every row, appending the stats to that card.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

[Serializable]
public class CarComponent
{
	[SerializeField]
	string name;
	[SerializeField]
	string guid;
	[SerializeField]
	int level;
	[SerializeField]
	int cardsToUpgrade;
	[SerializeField]
	int coinsToUpgrade;
	[SerializeField]
	int series;
	[SerializeField]
	Rarity rarity;
	[SerializeField]
	int reliability;
	[SerializeField]
	int power;
	[SerializeField]
	int aero;
	[SerializeField]
	int grip;
	[SerializeField]
	float pitStopTime;

	public string Name { get { return name; } set { this.name = value; } }
	public string Guid { get { return guid; } set { this.guid = value; } }
	public int Level { get { return level; } set { this.level = value; } }
	public int CardsToUpgrade { get { return cardsToUpgrade; } set { this.cardsToUpgrade = value; } }
	public int CoinsToUpgrade { get { return coinsToUpgrade; } set { this.coinsToUpgrade = value; } }
	public int Series { get { return series; } set { this.series = value; } }
	public Rarity RARITY { get { return rarity; } set { this.rarity = value; } }
	public int Reliability { get { return reliability; } set { this.reliability = value; } }
	public int Power { get { return power; } set { this.power = value; } }
	public int Aero { get { return aero; } set { this.aero = value; } }
	public int Grip { get { return grip; } set { this.grip = value; } }
	public float PitStopTime { get { return pitStopTime; } set { this.pitStopTime = value; } }

	/// <summary>
	/// Card type 0 marks car-part cards and DriversData uses 1, so the two kinds can be told apart
	/// in exported JSON.
	/// </summary>
	const int k_carPartCardType = 0;

	/// <summary>
	/// The part type is not stored on the row, so the caller supplies it; the returned card keeps
	/// its constructor defaults of dataVersion "0" and an empty stats list for the caller to fill.
	/// </summary>
	public CarComponentExportData ExtractCardData(CarComponentType type)
    {
		CarComponentExportData result = new CarComponentExportData
		{
			id = Guid,
			name = Name,
			rarity = (int)RARITY,
			series = this.Series,
			cardType = k_carPartCardType,
			carPartType = (int)type
		};
		return result;
    }

	/// <summary>
	/// Coins to upgrade are exported as softCurrencyToUpgrade. Level is not copied, so a stats
	/// entry's level is known only from its position in the card's list.
	/// </summary>
	public CarComponentStats ExtractComponentStats()
    {
		CarComponentStats stats = new CarComponentStats();
		stats.reliability = Reliability;
		stats.power = Power;
		stats.aero = Aero;
		stats.grip = Grip;
		stats.pitStopTime = PitStopTime;
		stats.cardsToUpgrade = CardsToUpgrade;
		stats.softCurrencyToUpgrade = CoinsToUpgrade;
		return stats;
    }
}
