using System;
using UnityEngine;

/// <summary>
/// The analytics and A/B-testing service. No such service is here: sessions and user details are
/// only logged, no A/B test data arrives, and each A/B attribute answers its default.
/// </summary>
public class ZalnoviaAnalytics : ZalnoviaSingleton<ZalnoviaAnalytics>
{
    public enum EAnalyticsProvider
    {
        k_eFuse,
        k_eAll
    }

    /// <summary>
    /// Raised when the A/B test service sends new test data.
    /// </summary>
    public event Action ABTestDataReceived;

    public static void StartSession()
    {
        ZalnoviaCore.Log("[ZalnoviaAnalytics] - Session started");
    }

    public static void DisplayNotifications(EAnalyticsProvider provider)
    {
        ZalnoviaCore.Log("[ZalnoviaAnalytics] - No in-app messages from " + provider);
    }

    public static bool GetABTestAttributeBool(string name, bool defaultValue)
    {
        return defaultValue;
    }

    public static int GetABTestAttributeInt(string name, int defaultValue, EAnalyticsProvider provider)
    {
        return defaultValue;
    }

    public void InitAttribution()
    {
        ZalnoviaCore.Log("[ZalnoviaAnalytics] - Attribution started");
    }

    public void SetCrashlyticUserDetails(string userId, string userName, string email)
    {
        ZalnoviaCore.Log("[ZalnoviaAnalytics] - Crash reports for user " + userId);
    }
}
