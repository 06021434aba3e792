using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Crate manager.
///
/// Holds the crates of the content and the player's crates in their slots (crate records), the free
/// crate timer and the race crate progress, all as the server sends them; unlocks and opens crates
/// through BackendAPI and shows what they gave.
/// </summary>
public class CrateManager : ZalnoviaSingleton<CrateManager>
{
    // A second free crate is there this long after the first one.
    private const int k_freeCrateIntervalHours = 4;

    // Race crate progress is in points; the crate is earned at this many.
    private const int k_raceCratePoints = 100;

    // The FTUE crate is added by the client and unlocks in this many seconds.
    private const int k_ftueCrateUnlockSeconds = 15;

    private List<Crate> m_crates = new List<Crate>();
    private List<CrateRecord> m_crateRecords = new List<CrateRecord>();

    // When the free crate can be claimed; the second one comes k_freeCrateIntervalHours later.
    private DateTime m_freeCrateClaimTime = DateTime.MinValue;
    private int m_raceCrateProgress;

    // ============================================================================================

    /// <summary>
    /// The crates of the content ("crates"), replacing any read before.
    /// </summary>
    public void SetDataFromServer(ResponseHelper data)
    {
        m_crates.Clear();

        var unparsedCrates = data.GetList<IDictionary<string, object>>("crates");
        for (var i = 0; i < unparsedCrates.Count; i++)
        {
            var crate = new ResponseHelper(unparsedCrates[i]);

            var possibleBoosts = crate.GetList<string>("possibleBoosts");
            var unparsedPrizes = crate.GetList<IDictionary<string, object>>("guaranteedPrizes");
            var guaranteedPrizes = new RewardData[unparsedPrizes.Count];
            for (var j = 0; j < unparsedPrizes.Count; j++)
            {
                guaranteedPrizes[j] = new RewardData(new ResponseHelper(unparsedPrizes[j]));
            }

            m_crates.Add(new Crate(
                crate.GetString("id", string.Empty),
                crate.GetString("name", string.Empty),
                (Crate.Type) crate.GetInt("type", (int) Crate.Type.None),
                crate.GetInt("series", 0),
                crate.GetInt("numberOfPrizes", 0),
                crate.GetFloat("softCurrencyChance", 0f),
                crate.GetString("softCurrencyAmountExpression", string.Empty),
                crate.GetFloat("hardCurrencyChance", 0f),
                crate.GetString("hardCurrencyAmountExpression", string.Empty),
                crate.GetFloat("boostChance", 0f),
                crate.GetString("boostAmountExpression", string.Empty),
                possibleBoosts.ToArray(),
                crate.GetInt("totalCards", 0),
                crate.GetInt("guaranteedRares", 0),
                crate.GetInt("guaranteedEpics", 0),
                crate.GetFloat("bonusRareChance", 0f),
                crate.GetFloat("bonusEpicChance", 0f),
                guaranteedPrizes,
                crate.GetInt("openingDuration", 0),
                crate.GetBool("usePlayerSeriesToGenerate", false)));
        }
    }

    /// <summary>
    /// The player's crates from a sync or any answer that carries them ("crateRecords"): they
    /// replace the local ones. The free crate time and the race crate progress are read when sent.
    /// </summary>
    public void SetRecordsFromServer(IDictionary<string, object> response)
    {
        var data = new ResponseHelper(response);

        if (data.ContainsKey("crateRecords"))
        {
            m_crateRecords = ParseCrateRecords(data);
        }

        if (data.ContainsKey("freeCrateClaimTime"))
        {
            UpdateFreeCrateTimeFromServer(data.GetString("freeCrateClaimTime", null));
        }

        if (data.ContainsKey("raceCrateProgress"))
        {
            m_raceCrateProgress = data.GetInt("raceCrateProgress", 0);
        }
    }

    /// <summary>
    /// One crate record as the server sends it: added, or replacing the record with its id.
    /// </summary>
    public void SetCrateRecordFromServerRecord(IDictionary<string, object> serverRecord)
    {
        var record = ParseCrateRecord(serverRecord);
        var index = m_crateRecords.FindIndex(r => r.GUID == record.GUID);

        if (index >= 0)
        {
            m_crateRecords[index] = record;
        }
        else
        {
            m_crateRecords.Add(record);
        }
    }

    /// <summary>
    /// The crates of the answer that the player did not hold before it, e.g. the crate a race won.
    /// </summary>
    public CrateRecord[] GetDiffCratesFromResponse(IDictionary<string, object> response)
    {
        var records = ParseCrateRecords(new ResponseHelper(response));

        return records.FindAll(r => GetCrateRecord(r.GUID) == null).ToArray();
    }

    public void UpdateFreeCrateTimeFromServer(string freeCrateClaimTime)
    {
        if (string.IsNullOrEmpty(freeCrateClaimTime))
        {
            return;
        }

        m_freeCrateClaimTime = TimeUtils.ParseJavaScriptISODateTimeString(freeCrateClaimTime);
    }

    // ============================================================================================

    public Crate GetCrate(string crateId)
    {
        return m_crates.Find(c => c.GUID == crateId);
    }

    /// <summary>
    /// The first crate of the content of this type.
    /// </summary>
    public Crate GetCrate(Crate.Type type)
    {
        return m_crates.Find(c => c.CrateType == type);
    }

    public CrateRecord GetCrateRecord(string crateRecordId)
    {
        return m_crateRecords.Find(r => r.GUID == crateRecordId);
    }

    public CrateRecord GetCrateRecordInSlot(int slotIndex)
    {
        return m_crateRecords.Find(r => r.SlotIndex == slotIndex);
    }

    /// <summary>
    /// The crate counting down to unlocked, if any; only one can at a time.
    /// </summary>
    public CrateRecord GetUnlockingCrateRecord()
    {
        return m_crateRecords.Find(r => r.IsUnlocking && !r.Unlocked);
    }

    public int NumCrates => m_crateRecords.Count;

    public int NumUnlocking => m_crateRecords.FindAll(r => r.IsUnlocking && !r.Unlocked).Count;

    public bool IsFreeCrateAvailable => Game.ServerTime >= m_freeCrateClaimTime;

    public bool AreTwoFreeCratesAvailable =>
        Game.ServerTime >= m_freeCrateClaimTime.AddHours(k_freeCrateIntervalHours);

    /// <summary>
    /// When the next free crate comes: the first one, or the second while the first is waiting.
    /// </summary>
    public DateTime NextFreeCrateDate =>
        IsFreeCrateAvailable ? m_freeCrateClaimTime.AddHours(k_freeCrateIntervalHours) : m_freeCrateClaimTime;

    public double SecondsUntilNextFreeCrate => Math.Max((NextFreeCrateDate - Game.ServerTime).TotalSeconds, 0.0);

    public int RaceCrateProgress => m_raceCrateProgress;

    public bool IsRaceCrateAvailable => m_raceCrateProgress >= k_raceCratePoints;

    // ============================================================================================

    /// <summary>
    /// Starts unlocking a crate. The FTUE crate is the client's own and unlocks here; the others
    /// unlock on the server, which sends the record back with its expiry date.
    /// </summary>
    public void UnlockCrate(CrateRecord crateRecord)
    {
        if (crateRecord.IsFTUECrate)
        {
            crateRecord.ExpiryDate = Game.ServerTime.AddSeconds(k_ftueCrateUnlockSeconds);
            EventRouter.Global.RouteEvent(MultiplayerEventCode.BeginUnlockingCrate);
            return;
        }

        BackendAPI.UnlockCrate(crateRecord.GUID, response =>
        {
            SetRecordsFromServer(response);
            EventRouter.Global.RouteEvent(MultiplayerEventCode.BeginUnlockingCrate);
        });
    }

    /// <summary>
    /// Opens a crate in a slot: an unlocked one, or a locked one rushed with premium currency.
    /// </summary>
    public void OpenCrate(CrateRecord crateRecord, bool usePremium = false)
    {
        var crateId = crateRecord.CrateID;

        BackendAPI.OpenCrate(crateId, crateRecord.GUID, usePremium, response =>
        {
            SetRecordsFromServer(response);
            OpenCrateRewardsFromServerResponse(crateId, "CrateSlot", response);
        });
    }

    public void OpenFreeCrate(Action onComplete)
    {
        BackendAPI.OpenFreeCrate(response =>
        {
            SetRecordsFromServer(response);
            OpenCrateRewardsFromServerResponse(GetCrate(Crate.Type.Free)?.GUID, "FreeCrate", response);
            onComplete?.Invoke();
        });
    }

    public void OpenRaceCrate(Action onComplete)
    {
        BackendAPI.OpenRaceCrate(response =>
        {
            SetRecordsFromServer(response);
            OpenCrateRewardsFromServerResponse(GetCrate(Crate.Type.Race)?.GUID, "RaceCrate", response);
            onComplete?.Invoke();
        });
    }

    /// <summary>
    /// Shows what an opened crate gave ("crateRewards"). The cards and currencies themselves come
    /// in with the same answer (cardRecords, user), read when it arrived.
    /// </summary>
    public void OpenCrateRewardsFromServerResponse(string crateId, string source, IDictionary<string, object> response)
    {
        var rewards = GetRewardsFromResponse(response);

        ZalnoviaScreenManager.OpenPopup(PopupNames.OpenCratePopup,
            new UIOpenCratePopup.Data(GetCrate(crateId), rewards, source));
    }

    /// <summary>
    /// Puts the FTUE crate in the first free slot, unless the player already has it; the server
    /// opens it once by its crate id.
    /// </summary>
    public void AddFTUECrate()
    {
        if (m_crateRecords.Exists(r => r.IsFTUECrate))
        {
            return;
        }

        var crate = GetCrate(Crate.Type.FTUE);
        if (crate == null)
        {
            Debug.LogError("[CrateManager] - No FTUE crate in the content.");
            return;
        }

        var slotIndex = 0;
        while (GetCrateRecordInSlot(slotIndex) != null)
        {
            slotIndex++;
        }

        m_crateRecords.Add(new CrateRecord(Guid.NewGuid().ToString(), crate.GUID, Crate.Type.FTUE,
            new DateTime().ToUniversalTime(), slotIndex));
    }

    // ============================================================================================

    private static RewardData[] GetRewardsFromResponse(IDictionary<string, object> response)
    {
        var unparsedRewards = new ResponseHelper(response).GetList<IDictionary<string, object>>("crateRewards");
        var rewards = new RewardData[unparsedRewards.Count];

        for (var i = 0; i < unparsedRewards.Count; i++)
        {
            rewards[i] = new RewardData(new ResponseHelper(unparsedRewards[i]));
        }

        return rewards;
    }

    private static List<CrateRecord> ParseCrateRecords(ResponseHelper data)
    {
        var unparsedRecords = data.GetList<IDictionary<string, object>>("crateRecords");
        var records = new List<CrateRecord>(unparsedRecords.Count);

        for (var i = 0; i < unparsedRecords.Count; i++)
        {
            records.Add(ParseCrateRecord(unparsedRecords[i]));
        }

        return records;
    }

    /// <summary>
    /// A null expiry date means the crate has not started unlocking.
    /// </summary>
    private static CrateRecord ParseCrateRecord(IDictionary<string, object> serverRecord)
    {
        var record = new ResponseHelper(serverRecord);
        var expiry = record.GetString("expiryDate", null);

        return new CrateRecord(
            record.GetString("id", string.Empty),
            record.GetString("crateId", string.Empty),
            (Crate.Type) record.GetInt("type", (int) Crate.Type.None),
            string.IsNullOrEmpty(expiry)
                ? new DateTime().ToUniversalTime()
                : TimeUtils.ParseJavaScriptISODateTimeString(expiry),
            record.GetInt("slotIndex", 0));
    }
}
