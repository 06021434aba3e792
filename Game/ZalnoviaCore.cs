using System;
using UnityEngine;

/// <summary>
/// The platform layer: logging, localisation, device and app facts. The native parts (system
/// dialogs, screenshots, the photo album, camera permission, a TV check) have no device behind them
/// here: they log and answer no.
/// </summary>
public class ZalnoviaCore : ZalnoviaSingleton<ZalnoviaCore>
{
    public static void Log(string message)
    {
        Debug.Log(message);
    }

    public static void DebugLog(string message)
    {
        Debug.Log(message);
    }

    public static void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    public static void LogError(string message)
    {
        Debug.LogError(message);
    }

    /// <summary>
    /// The text of the key in the current language; the key itself when it has none.
    /// </summary>
    public static string Localise(string key)
    {
        return Language.Find(key) ?? key;
    }

    public static bool LocaliseKeyExists(string key)
    {
        return Language.Find(key) != null;
    }

    /// <summary>
    /// 1 for a low-end device to 3 for a high-end one, from its cores and memory.
    /// </summary>
    public static int GetDevicePowerIndex()
    {
        if (SystemInfo.processorCount >= 8 && SystemInfo.systemMemorySize >= 4096)
        {
            return 3;
        }
        return SystemInfo.processorCount >= 4 && SystemInfo.systemMemorySize >= 2048 ? 2 : 1;
    }

    public static string GetBundleIdentifier()
    {
        return Application.identifier;
    }

    public static string GetBundleVersion()
    {
        return Application.version;
    }

    public static string[] GetCommandLineArgs()
    {
        return Environment.GetCommandLineArgs();
    }

    public static string DeviceIdentifier()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    public static string VendorIdentifier()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    public static bool IsDeviceTV()
    {
        return false;
    }

    public static bool IsInternetAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public static bool HasCameraPermissions()
    {
        return false;
    }

    public static string GetPictureStorageDirectory()
    {
        return Application.persistentDataPath;
    }

    /// <summary>
    /// Calls the method on every active object, as the native layer does when the app's view is
    /// covered or shown again.
    /// </summary>
    public static void GlobalBroadcastMessage(string methodName, bool value)
    {
        var objects = new System.Collections.Generic.HashSet<GameObject>();
        foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            objects.Add(behaviour.gameObject);
        }
        foreach (GameObject go in objects)
        {
            go.SendMessage(methodName, value);
        }
    }

    public static void ShowSystemDialog(string title, string message, string okButton, string cancelButton, Action<bool> onClosed)
    {
        Log("[ZalnoviaCore] - No system dialog on this device: " + title + " - " + message);
    }

    public static void TakeScreenshot(string filename, int maxFileSize, Action onTaken)
    {
        Log("[ZalnoviaCore] - No screenshot on this device: " + filename);
    }

    public static void SaveScreenshotToPhotoAlbum(string filename, int maxFileSize, Action onSaved)
    {
        Log("[ZalnoviaCore] - No photo album on this device: " + filename);
    }

    public static void SetLibGCFreeSpaceDivisor(int divisor)
    {
    }
}
