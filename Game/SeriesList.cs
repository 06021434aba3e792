/*
 * Holds the selectable race series and tracks which one the session uses. Each Series keeps
 * designer-set values in serialized fields and runtime copies in non-serialized fields.
 * SetDataFromServer fills the runtime copies from a server response keyed by series index.
 * ToExportDataList writes the serialized values under the same index and key names to JSON.
 * SelectSeries, SetAsRaceWeekend and the FTUE index cached in OnEnable decide what CurrentSeries
 * returns, and GetLoadout reads team loadouts from that series, falling back to a default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class SeriesRaceData
{
    public F1TrackData TrackData;
}

[Serializable]
public class Series
{
    public string m_seriesTitle;
    public string m_seriesDifficulty;
    public SeriesType m_seriesType;
    public bool m_showInList;
    [Header("UI")]
    public Sprite m_seriesImage;
    public Sprite m_seriesPreviewImage;
    public Color m_colour;
    public Color m_secondaryColour;

    /// <summary>
    /// Within Series these private values are read only by ToExportData; the server-updated runtime
    /// values are the public non-serialized fields below.
    /// </summary>
    [SerializeField] private int m_trophiesGainedOnWin;
    [SerializeField] private int m_trophiesLostOnLoss;
    [SerializeField] private int m_wager;
    [SerializeField] private int m_maxFlags;
    [SerializeField] private int m_flagRequirement;
    [SerializeField] private int[] m_matchmakingBrackets;
    /// <summary>
    /// Not saved with the asset, so each starts at 0 until SetDataFromServer writes it.
    /// </summary>
    [NonSerialized] public int TrophiesGainedOnWin;
    [NonSerialized] public int TrophiesLostOnLoss;
    [NonSerialized] public int Wager;
    [NonSerialized] public int MaxFlags;
    [NonSerialized] public int FlagRequirement;

    [Header("Tracks")]
    public F1TrackData[] m_trackDatas;
    [Header("Loadouts")]
    public TeamLoadout PlayerLoadout;
    public TeamLoadout RivalLoadout;
    public TeamLoadout Mercedes;
    public TeamLoadout Ferrari;
    public TeamLoadout RedBull;
    public TeamLoadout ForceIndia;
    public TeamLoadout Williams;
    public TeamLoadout Renault;
    public TeamLoadout Tororosso;
    public TeamLoadout Haas;
    public TeamLoadout Mclaren;
    public TeamLoadout Sauber;

    public QuaroLia.TeamLoadoutData[] GetLoadoutData()
    {
        // Entries keep a fixed order of twelve: player, rival, then the ten team loadouts in field
        // order.
        return new QuaroLia.TeamLoadoutData[12]
        {
            PlayerLoadout.Data,
            RivalLoadout.Data,
            Mercedes.Data, Ferrari.Data, RedBull.Data, ForceIndia.Data, Williams.Data, Renault.Data,
            Tororosso.Data, Haas.Data, Mclaren.Data, Sauber.Data
        };
    }

    public SeriesExportData ToExportData(int seriesIndex)
    {
        SeriesExportData result = new SeriesExportData();
        
        // seriesIndex is the position in m_series, the same value SetDataFromServer later reads
        // back as "index".
        result.index = seriesIndex;
        result.entryFee = m_wager;
        result.winFlags = m_trophiesGainedOnWin;
        result.lossFlags = m_trophiesLostOnLoss;
        result.maxFlags = m_maxFlags;
        result.flagsToUnlock = m_flagRequirement;

        // Tracks are exported by GUID, in the asset's order.
        string[] track_ids = new string[m_trackDatas.Length];
        for(int i = 0; i < m_trackDatas.Length; ++i)
        {
            track_ids[i] = m_trackDatas[i].TrackDataGUID;
        }
        result.trackIds = track_ids;
        // The player loadout is not exported. The rival becomes botLoadout and the ten teams fill
        // aiCarLoadouts, each passed through WithZeroIndexedLevels.
        result.botLoadout = RivalLoadout.Data.WithZeroIndexedLevels();
        result.aiCarLoadouts = new List<QuaroLia.TeamLoadoutData>();
        result.aiCarLoadouts.Add(Mercedes.Data.WithZeroIndexedLevels());
        result.aiCarLoadouts.Add(Ferrari.Data.WithZeroIndexedLevels());
        result.aiCarLoadouts.Add(RedBull.Data.WithZeroIndexedLevels());
        result.aiCarLoadouts.Add(ForceIndia.Data.WithZeroIndexedLevels());
        result.aiCarLoadouts.Add(Williams.Data.WithZeroIndexedLevels());
        result.aiCarLoadouts.Add(Renault.Data.WithZeroIndexedLevels());
        result.aiCarLoadouts.Add(Tororosso.Data.WithZeroIndexedLevels());
        result.aiCarLoadouts.Add(Haas.Data.WithZeroIndexedLevels());
        result.aiCarLoadouts.Add(Mclaren.Data.WithZeroIndexedLevels());
        result.aiCarLoadouts.Add(Sauber.Data.WithZeroIndexedLevels());
        // Arrays are reference types, so the export shares the asset's brackets array rather than
        // a copy.
        result.matchmakingBrackets = m_matchmakingBrackets;
        return result;
    }
}

// Create list of series for the user to select from
[CreateAssetMenu(menuName = "F1/Prototype/Series List")]
public class SeriesList : ExportableScriptableObject
{
    /// <summary>
    /// Index of the first series typed FTUE, or 0 if there is none; set in OnEnable.
    /// </summary>
    int m_ftueSeries = 0;

    public bool IsRaceWeekend { get; private set; }

    public Series[] m_series;

    [SerializeField] private TeamLoadout DefaultLoadout;
    /// <summary>
    /// Set to -1 by SetAsRaceWeekend, which makes CurrentSeries return null outside the FTUE
    /// practice race.
    /// </summary>
    int m_currentSeries = 0;

    public int CurrentSeriesIndex { get { return m_currentSeries; } }

    public Series CurrentSeries
    {
        get
        {
            // During the FTUE practice race the FTUE series overrides any selection.
            if (Game.FTUE.IsFTUEInPracticeRace)
                return m_series[m_ftueSeries];
            // A negative index, as set for a race weekend, yields null.
            return m_currentSeries < 0 ? null : m_series[m_currentSeries];
        }
    }

    private void OnEnable()
    {
        // Cache FTUE series index
        m_ftueSeries = 0;
        // Stops at the first match, so if several series are typed FTUE the earliest one is used.
        for(int i = 0; i < m_series.Length; i++)
        {
            if(m_series[i].m_seriesType == SeriesType.FTUE)
            {
                m_ftueSeries = i;
                break;
            }
        }
    }

    public void SetDataFromServer(ResponseHelper data)
    {
        List<IDictionary<string, object>> responseList = data.GetList<IDictionary<string, object>>("series");
        ZalnoviaCore.Log("Update series list from server: " + responseList.Count + " (local: "+m_series.Length+")");
        for(int i = 0; i < responseList.Count; ++i)
        {
            ResponseHelper series = new ResponseHelper(responseList[i]);
            // Series can only ever be updated, never added on the client here (no prefabs, tracks or loadouts)
            int seriesIndex = series.GetInt("index", 0);
            if(seriesIndex < 0 || seriesIndex >= m_series.Length)
            {
                ZalnoviaCore.Log("Ignoring series " + seriesIndex + " as it doesn't exist on the client...");
                continue;
            }
            Series target = m_series[seriesIndex];
            // A missing key sets the value to 0 rather than keeping the previous one.
            target.Wager = series.GetInt("entryFee", 0);
            target.TrophiesGainedOnWin = series.GetInt("winFlags", 0);
            target.TrophiesLostOnLoss = series.GetInt("lossFlags", 0);
            target.FlagRequirement = series.GetInt("flagsToUnlock", 0);
            target.MaxFlags = series.GetInt("maxFlags", 0);

            // Track filtering is skipped when the host type is at its default value. Otherwise
            // only local tracks whose GUID appears in trackIds are kept, in local order, and
            // server ids with no local track are dropped. Because the array is replaced, a later
            // response can only narrow it further.
            if (Game.LoginManager.HostType != default(ZalnoviaBackend.HostType))
            {
                List<string> trackIds = series.GetList<string>("trackIds");
                var tracks = target.m_trackDatas.Where(d => trackIds.Contains(d.TrackDataGUID));
                target.m_trackDatas = tracks.ToArray();
            }
        }

    }

    public void SetAsRaceWeekend()
    {
        m_currentSeries = -1;
        IsRaceWeekend = true;
    }

    /// <summary>
    /// seriesIndex counts only series with m_showInList set. Example: with flags [true, false,
    /// true], seriesIndex 1 returns m_series[2]; past the last visible series it returns null.
    /// </summary>
    public Series GetSeries(int seriesIndex)
    {
        int list_pos = 0;
        for (int i = 0; i < m_series.Length; i++)
        {
            if (m_series[i].m_showInList)
            {
                if (list_pos == seriesIndex)
                {
                    return m_series[i];
                }
                else
                {
                    list_pos += 1;
                }
            }
        }
        return null;
    }

    public void SelectSeries(int index)
    {
        // Unlike GetSeries, index is a raw m_series position. An out-of-range index is logged but
        // still stored.
        if (index < 0 || index >= m_series.Length)
            Debug.LogError("Invalid series index " + index);

        m_currentSeries = index;
        IsRaceWeekend = false;
        Debug.Log("Selected series: " + CurrentSeries.m_seriesTitle);
    }

    public TeamLoadout GetPlayerLoadout()
    {
        return GetLoadout(QuaroLia.Team.Player);
    }

    public TeamLoadout GetLoadout(QuaroLia.Team team)
    {
        // Goes through CurrentSeries, so during the FTUE practice race the FTUE series' loadouts
        // are returned.
        Series series = CurrentSeries;
        if (series == null)
        {
            Debug.LogError("Trying to get loadout, but no Series is selected");
            return DefaultLoadout;
        }
        switch (team)
        {
            case QuaroLia.Team.Player: return series.PlayerLoadout;
            case QuaroLia.Team.Bot: return series.RivalLoadout;
            case QuaroLia.Team.Ferrari: return series.Ferrari;
            case QuaroLia.Team.RedBull: return series.RedBull;
            case QuaroLia.Team.Mercedes: return series.Mercedes;
            case QuaroLia.Team.ForceIndia: return series.ForceIndia;
            case QuaroLia.Team.Williams: return series.Williams;
            case QuaroLia.Team.Renault: return series.Renault;
            case QuaroLia.Team.Tororosso: return series.Tororosso;
            case QuaroLia.Team.haas: return series.Haas;
            case QuaroLia.Team.Mclaren: return series.Mclaren;
            case QuaroLia.Team.Sauber: return series.Sauber;
        }
        // Teams without a case also get DefaultLoadout.
        return DefaultLoadout;
    }

    // Returns the index that should be considered 'new' to the user, 0 if none
    public int NewSeriesUnlocked()
    {
        // Example: a highest series of 3 with last seen 2 returns 3. Once last seen reaches 3 it
        // returns 0, the same value as having nothing new.
        int highest = ZalnoviaSaveManager<Save>.Current.GetCurrentSeries();
        int lastSeen = ZalnoviaSaveManager<Save>.Current.GetLastSeenHighestSeries();
        if (lastSeen < highest)
        {
            return highest;
        }
        return 0;
    }

    public override void Export()
    {
        List<SeriesExportData> exportData = ToExportDataList();

        string json = JsonConvert.SerializeObject(exportData, Formatting.Indented);

        // Paths are relative to the process's working directory. CreateDirectory does nothing if
        // the folder already exists, and any existing file is overwritten.
        Directory.CreateDirectory("JSON/Series");
        File.WriteAllText("JSON/Series/Series.json", json);
    }

    private List<SeriesExportData> ToExportDataList()
    {
        List<SeriesExportData> result = new List<SeriesExportData>();
        // The loop index becomes each entry's index, keeping it aligned with the index
        // SetDataFromServer reads.
        for (int i = 0; i < m_series.Length; ++i)
        {
            Series series = m_series[i];
            SeriesExportData export_data = series.ToExportData(i);
            result.Add(export_data);
        }
        return result;
    }
}

[Serializable]
public class SeriesExportData
{
    /// <summary>
    /// The field names become the JSON keys and match the keys SetDataFromServer reads, so renaming
    /// one puts the two out of step.
    /// </summary>
    public int version;
    public int index;
    public int entryFee;
    public int winFlags;
    public int lossFlags;
    public int flagsToUnlock;
    public int maxFlags;
    public string[]                     trackIds;
    public QuaroLia.TeamLoadoutData botLoadout;
    public List<QuaroLia.TeamLoadoutData> aiCarLoadouts;
    public int[]                        matchmakingBrackets;
}
