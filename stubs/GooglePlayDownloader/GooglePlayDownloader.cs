// Stand-in for the Google Play OBB Downloader plugin (GooglePlayDownloader): this is not Android,
// so RunningOnAndroid answers false and the game starts on its own path. There is no expansion
// storage and no expansion file; the download service, which would check the licence key, always
// refuses, so no download ever progresses or completes.
using UnityEngine;

public static class GooglePlayDownloader
{
    public static bool RunningOnAndroid()
    {
        return false;
    }

    public static string GetExpansionFilePath()
    {
        return null;
    }

    public static string GetMainOBBPath()
    {
        return null;
    }

    public static string GetMainOBBPath(string expansionFilePath)
    {
        return null;
    }

    public static void SetPublicKey(string publicKey)
    {
    }

    public static void FetchOBB()
    {
        Debug.Log("GooglePlayDownloader: the download service refused (licence check failed).");
    }

    public static bool IsDownloadComplete()
    {
        return false;
    }

    public static int GetProgressPercent()
    {
        return 0;
    }

    public static string GetProgressFraction()
    {
        return "0/0";
    }

    public static string GetSpeedOfDownload()
    {
        return "0";
    }

    public static string GetTimeRemaining()
    {
        return string.Empty;
    }

    public static void PrintOBBData()
    {
        Debug.Log("GooglePlayDownloader: no expansion file.");
    }

    public static void RunDummyActivity()
    {
    }
}
