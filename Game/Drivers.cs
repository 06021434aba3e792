/*
 * Turns the rows of a Drivers asset into one JSON file. Each DriversData row is tied to a driver
 * by its Guid, and rows sharing a Guid merge into a single DriverExportData whose
 * driverStatsPerLevel list gets one DriverStats per row. The card fields come from the first row
 * seen for each Guid through ExtractCardData, while ExtractDriverStats supplies every row's stats.
 * The merged records are written in key order to JSON/<type name>/<WorksheetName>.json with
 * Newtonsoft's JsonConvert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class DriverExportData
{
    /// <summary>
    /// Properties are public and lower-case so JsonConvert writes them under these exact names; the
    /// const below is not written.
    /// </summary>
    public string dataVersion { get; set; }
    public string id { get; set; }
    public string name { get; set; }
    public int rarity { get; set; }
    public int series { get; set; }
    public int cardType { get; set; }
    public string icon { get; set; }

    public List<DriverStats> driverStatsPerLevel { get; set; }
    public string country { get; set; }
    public string birthday { get; set; }
    public string team { get; set; }
    public int numPodiums { get; set; }
    public int numChampionships { get; set; }
    public int highestRaceFinish { get; set; }
    public int highestGridPosition { get; set; }
    public string bio { get; set; }

    const int driverCardType = 1;


    public DriverExportData()
    {
        dataVersion = "0";
        id = string.Empty;
        name = string.Empty;
        rarity = 0;
        series = 0;
        // cardType starts at the driverCardType constant, and driverStatsPerLevel starts empty but
        // non-null so callers can add to it without creating it.
        cardType = driverCardType;
        icon = string.Empty;
        driverStatsPerLevel = new List<DriverStats>();
        country = string.Empty;
        birthday = string.Empty;
        team = string.Empty;
        numPodiums = 0;
        numChampionships = 0;
        highestRaceFinish = 0;
        highestGridPosition = 0;
        bio = string.Empty;
    }
}


[Serializable]
public class Drivers : ExportableScriptableObject<DriversData[]>
{
    public DriversData[] dataArray;

    [HideInInspector]
    [SerializeField]
    public string SheetName = string.Empty;

    [HideInInspector]
    [SerializeField]
    public string WorksheetName = string.Empty;

    void OnEnable()
    {
        if (dataArray == null)
        {
            dataArray = new DriversData[0];
        }
    }

    public override void Export()
    {
        // Keyed by Guid, the SortedList both merges rows of the same driver and orders the output
        // by id with the default string comparer; a null Guid makes ContainsKey throw.
        SortedList<string, DriverExportData> exportDataList = new SortedList<string, DriverExportData>();

        foreach (DriversData driverData in dataArray)
        {
            string id = driverData.Guid;
            DriverExportData exportData;

            // Example: rows with Guids B, A, B give two entries, A then B, and B's list holds two
            // stats in row order.
            if (exportDataList.ContainsKey(id))
            {
                exportData = exportDataList[id];
            }
            else
            {
                exportData = driverData.ExtractCardData();
                exportDataList.Add(id, exportData);
            }

            DriverStats driverStats = driverData.ExtractDriverStats();
            exportData.driverStatsPerLevel.Add(driverStats);
        }

        // Only the Values are serialized, so a Guid appears in the JSON only through whatever
        // ExtractCardData put in id.
        string exportJsonText = JsonConvert.SerializeObject(exportDataList.Values);

        // GetType().Name is the runtime class name, so a subclass writes to its own folder;
        // CreateDirectory does nothing if the folder exists, and WriteAllText replaces any earlier
        // file for this worksheet.
        Directory.CreateDirectory(string.Format("JSON/{0}", GetType().Name));
        File.WriteAllText(string.Format("JSON/{0}/{1}.json", GetType().Name, WorksheetName), exportJsonText);
    }
}

[System.Serializable]
public class DriverStats
{

    [SerializeField]
    public int overtaking { get; set; }
    [SerializeField]
    public int blocking { get; set; }
    [SerializeField]
    public int smoothness { get; set; }
    [SerializeField]
    public int fuelUse { get; set; }
    [SerializeField]
    public int tyreUse { get; set; }
    [SerializeField]
    public int wetWeatherability { get; set; }

    //Level up values
    [SerializeField]
    public int cardsToUpgrade { get; set; }
    [SerializeField]
    public int softCurrencyToUpgrade { get; set; }


    /// <summary>
    /// Leaves every stat and upgrade cost at 0 until set.
    /// </summary>
    public DriverStats()
    {

    }
}
