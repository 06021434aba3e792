/*
 * Holds the player's session values from the server profile and tracks coin and cash balances.
 * UpdateProfileFromServer fills the fields, and all balance updates go through CurrencyChanged.
 * After the first profile update, CurrencyChanged reports each change to analytics with a reason
 * taken from a queue and raises a CurrencyChanged event. The CanAfford methods compare balances
 * against prices.
 */
using HDNA.Analytics;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SessionState
{
    /// <summary>
    /// Key names in the server profile response.
    /// </summary>
    const string k_profilePremiumCurrency = "hardCurrency";
    const string k_profileSoftCurrency = "softCurrency";
    const string k_profileCurrentDivision = "currentDivision";
    const string k_profileFlags = "seriesFlags";
    const string k_profileRacePoints = "racePoints";
    const string k_profileSocialName = "socialName";
    const string k_profileZalnoviaId = "zalnoviaId";

    private int m_softCurrency = 0;
    private int m_premiumCurrency = 0;
    /// <summary>
    /// A single FIFO shared by both currencies; each reported change consumes the oldest reason,
    /// whichever currency it is for.
    /// </summary>
    private Queue<string> m_currencyChangeReasons = null;
    /// <summary>
    /// True until the first UpdateProfileFromServer completes. While it is true, balance changes
    /// are applied silently, with no analytics report and no event.
    /// </summary>
    private bool m_isBootUpdate = true;

    public string PlayerName { get; set; }
    public int RacePoints { get; set; }
    public int[] SeriesFlags { get; set; }
    public int CurrentDivision { get; set; }
    public Dictionary<string, CardRecord> CardRecords { get; set; }
    public bool DidEnterRaceWeekend { get; set; }
    public bool DidQualifyRaceWeekend { get; set; }
    public int RaceWeekendDifficulty { get; set; }
    public int RaceWeekendRacesInRound { get; set; }

    public int SoftCurrency { get { return m_softCurrency; } set { m_softCurrency = value; } }
    public int PremiumCurrency { get { return m_premiumCurrency; } set { m_premiumCurrency = value; } }
    private bool m_isRequestingFacebookProfilePicture;

    public SessionState()
    {
        // Starts empty rather than null, so GetSeriesFlags and GetTotalFlags work before the
        // profile arrives.
        SeriesFlags = new int[0];
        CardRecords = new Dictionary<string, CardRecord>();
        m_currencyChangeReasons = new Queue<string>();
    }

    public void UpdateProfileFromServer(ResponseHelper responseHelper)
    {
        int softCurrency = responseHelper.GetInt(k_profileSoftCurrency, 0);
        int premiumCurrency = responseHelper.GetInt(k_profilePremiumCurrency, 0);
        string socialName = responseHelper.GetString(k_profileSocialName, String.Empty);

        CurrentDivision = responseHelper.GetInt(k_profileCurrentDivision, 0);
        // Flags are set before the name branch, so GetTotalFlags below already sums the new
        // values.
        SeriesFlags = responseHelper.GetList<int>(k_profileFlags).ToArray();
        RacePoints = responseHelper.GetInt(k_profileRacePoints, 0);
        SoftCurrencyChanged(softCurrency);
        PremiumCurrencyChanged(premiumCurrency);

        if (!String.IsNullOrEmpty(socialName))
        {
            Game.SessionState.PlayerName = socialName;
            Game.Get.PlayerProfile.SetUser(socialName, Game.SessionState.GetTotalFlags(), ZalnoviaSocial.Get.PlayerUser.FacebookID);
        }
        else
        {
            string zalnoviaId = responseHelper.GetString(k_profileZalnoviaId, String.Empty);
            // With no social name, a display name is built from the zalnovia id, which may itself be
            // empty.
            Game.SessionState.PlayerName = UserData.FakeUserNameFromID(zalnoviaId);
        }
        m_isBootUpdate = false;
    }

    /// <summary>
    /// Example: with three entries, series 5 reads index 2 and -1 reads index 0.
    /// </summary>
    public int GetSeriesFlags(int series)
    {
        // If the data hasn't been loaded yet from the server, return 0, otherwise clamp index into range
        return SeriesFlags.Length == 0 ? 0 : SeriesFlags[Mathf.Clamp(series, 0, SeriesFlags.Length - 1)];
    }

    public int GetTotalFlags()
    {
        int total = 0;
        foreach (int x in SeriesFlags)
            total += x;
        return total;
    }

    /// <summary>
    /// N0 groups thousands by the current culture and shows no decimals; for example, 12345 becomes
    /// 12,345 under en-US.
    /// </summary>
    public string GetSoftCurrencyFormatted() { return SoftCurrency.ToString("N0"); }
    public string GetPremiumCurrencyFormatted() { return PremiumCurrency.ToString("N0"); }
    private void SoftCurrencyChanged(int newValue) { CurrencyChanged("Coins", ref m_softCurrency, newValue); }
    private void PremiumCurrencyChanged(int newValue) { CurrencyChanged("Cash", ref m_premiumCurrency, newValue); }

    public void UpdateSoftCurrency(int newValue)
    {
        SoftCurrencyChanged(newValue);
    }

    public void UpdatePremiumCurrency(int newValue)
    {
        PremiumCurrencyChanged(newValue);
    }

    /// <summary>
    /// Equal values do nothing, so no reason is consumed. The delta is computed before current is
    /// overwritten and the event fires after it, so listeners read the new balance. Example: coins
    /// going from 500 to 350 reports CurrencySpent("Coins", 150, reason).
    /// </summary>
    private void CurrencyChanged(string type, ref int current, int newValue)
    {
        if (newValue != current)
        {
            if (!m_isBootUpdate)
            {
                ReportCurrencyChange(type, newValue - current);
            }
            current = newValue;

            if (!m_isBootUpdate)
            {
                EventRouter.Global.RouteEvent(F1EventCode.CurrencyChanged);
            }
        }
    }

    public void SetCurrencyChangeReason(string reason)
    {
        m_currencyChangeReasons.Enqueue(reason);
    }

    private void ReportCurrencyChange(string type, int delta)
    {
        // With no queued reason, the change is not reported at all.
        if (m_currencyChangeReasons.Count > 0)
        {
            string source = m_currencyChangeReasons.Dequeue();
            if (delta < 0)
            {
                ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencySpent(type, delta * -1, source);
            }
            else
            {
                ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencyGiven(type, delta, source);
            }
        }
    }

    public bool CanAfford(StoreItem item)
    {
        // Items bought with real money are always affordable
        if (item.IsPriceRealMoney)
            return true;
        // Hard-currency items use the premium balance; all others use the soft one.
        int funds = (item.IsPriceHardCurrency ? PremiumCurrency : SoftCurrency);
        return funds >= item.Price;
    }

    public bool CanAffordLivery(int price)
    {
        return PremiumCurrency >= price;
    }

    public bool CanAfford(Card card)
    {
        return SoftCurrency >= card.CoinsToUpgrade;
    }
}
