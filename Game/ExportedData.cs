/*
 * Defines the JSON shapes for exported boost and car-part cards and the Unity asset that turns a
 * sheet of car-part rows into one JSON file. CarComponentList.Export groups its rows by Guid into
 * cards, each holding the stats of every row with that Guid in row order. It then serializes the
 * cards and writes them under a folder named after the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

#region CarComponents

[Serializable]
public class BoostExportData
{
	/// <summary>
	/// Defaults avoid nulls in serialized output: empty strings, version "0" and an empty buffs
	/// list.
	/// </summary>
	public BoostExportData()
	{
		dataVersion = "0";
		id = string.Empty;
		name = string.Empty;
		description = string.Empty;
		buffs = new List<BoostStat>();
	}

    [SerializeField]
    public string dataVersion { get; set; }
    [SerializeField]
    public string id { get; set; }
    [SerializeField]
    public string name { get; set; }
    [SerializeField]
    public string description { get; set; }
    [SerializeField]
    public List<BoostStat> buffs { get; set; }
}

[Serializable]
public class BoostStat
{
    [SerializeField]
    public string name { get; set; }
    [SerializeField]
    public string modifier { get; set; }
    [SerializeField]
    public int tier { get; set; }
}

[Serializable]
public class CarComponentExportData
{
	public CarComponentExportData()
	{
		dataVersion = "0";
		id = string.Empty;
		name = string.Empty;
		rarity = 0;
		series = 0;
		cardType = 0;
		carPartType = 0;
		carPartStatsPerLevel = new List<CarComponentStats>();
	}

	[SerializeField]
	public string dataVersion { get; set; }
	[SerializeField]
	public string id { get; set; }
	[SerializeField]
	public string name { get; set; }
	[SerializeField]
	public int rarity { get; set; }
	[SerializeField]
	public int series { get; set; }
	[SerializeField]
	public int cardType { get; set; }
	[SerializeField]
	public int carPartType { get; set; }
	[SerializeField]
	public List<CarComponentStats> carPartStatsPerLevel { get; set; }
}

[Serializable]
public class CarComponentList : ExportableScriptableObject<CarComponent[]>
{
	public CarComponent[] dataArray;
	[HideInInspector]
	[SerializeField]
	public string SheetName = string.Empty;
	[HideInInspector]
	[SerializeField]
	public string WorksheetName = string.Empty;

	/// <summary>
	/// Unity calls this when the asset loads or is created, and the empty array lets Export's loop
	/// run zero times instead of failing on null.
	/// </summary>
	void OnEnable()
	{
		if (dataArray == null)
		{
			dataArray = new CarComponent[0];
		}
	}
	
	public override void Export()
	{
		// Keyed by Guid so rows sharing a Guid merge into one card and cards come out in key
		// order; a null Guid makes ContainsKey throw.
		SortedList<string, CarComponentExportData> carComponentCards = new SortedList<string, CarComponentExportData>();

		foreach (CarComponent carComponent in dataArray)
		{
			CarComponent comp = carComponent;
			CarComponentExportData card;

			if (carComponentCards.ContainsKey(comp.Guid))
			{
				card = carComponentCards[comp.Guid];
			}
			else
			{
				// Worksheet "Front Wing" becomes "FRONTWING" and must match a CarComponentType
				// name exactly. Parsing runs only for a new Guid, so an empty sheet never fails
				// here.
				if (!Enum.TryParse<CarComponentType>(WorksheetName.Replace(" ", string.Empty).ToUpper(), out CarComponentType carPartType))
				{
					throw new Exception();
				}

				card = comp.ExtractCardData(carPartType);
				carComponentCards.Add(comp.Guid, card);
			}

			CarComponentStats stats = comp.ExtractComponentStats();
			// Example: rows A, A, B give two cards, A with two stats entries and B with one, and
			// list index follows row order.
			card.carPartStatsPerLevel.Add(stats);
		}

		string json = JsonConvert.SerializeObject(carComponentCards.Values);
		Directory.CreateDirectory(string.Format("JSON/{0}", this.GetType().Name));
		{
			string fileName = WorksheetName;
			// Maps three worksheet names to file names; others are used as is, and an existing
			// file is overwritten.
			if (fileName == "Engines")
			{
				fileName = "Engine";
			}
			else if (fileName == "FrontWing")
			{
				fileName = "Front Wing";
			}
			else if (fileName == "RearWing")
			{
				fileName = "Rear Wing";
			}
			File.WriteAllText(string.Format("JSON/{0}/{1}.json", this.GetType().Name, fileName), json);
		}
	}
}

[Serializable]
public class CarComponentStats
{
	[SerializeField]
	public int reliability { get; set; }
	[SerializeField]
	public int power { get; set; }
	[SerializeField]
	public int aero { get; set; }
	[SerializeField]
	public int grip { get; set; }
	[SerializeField]
	public float pitStopTime { get; set; }
	[SerializeField]
	public int cardsToUpgrade { get; set; }
	[SerializeField]
	public int softCurrencyToUpgrade { get; set; }
}
#endregion
