/*
 * Sends each read, write and delete either to a Prefs store named LocalPrefs, made on first use,
 * or to Unity's PlayerPrefs, depending on the local flag. The flag defaults to false on every
 * method except DeleteAll. The two stores are separate, so a key written with local set to true is
 * not seen by a read with local left false.
 */
using UnityEngine;

/// <summary>
/// Player settings: the local ones (kept on this device only, in their own Prefs file) and the
/// others (Unity's PlayerPrefs).
/// </summary>
public class ZalnoviaPlayerPrefs : ZalnoviaSingleton<ZalnoviaPlayerPrefs>
{
    private static Prefs s_localPrefs;

    public static Prefs LocalPrefs
    {
        // The store is created on the first access and cached, so every later call uses the same
        // Prefs instance.
        get { return s_localPrefs ?? (s_localPrefs = new Prefs("LocalPrefs", false)); }
    }

    public static int GetInt(string key, int defaultValue = 0, bool local = false)
    {
        return local ? LocalPrefs.GetInt(key, defaultValue) : PlayerPrefs.GetInt(key, defaultValue);
    }

    public static string GetString(string key, string defaultValue = null, bool local = false)
    {
        // When the key is missing, defaultValue is returned; it is null unless the caller passes
        // one.
        return local ? LocalPrefs.GetString(key, defaultValue) : PlayerPrefs.GetString(key, defaultValue);
    }

    public static void SetInt(string key, int value, bool local = false)
    {
        if (local)
        {
            LocalPrefs.SetInt(key, value);
        }
        else
        {
            PlayerPrefs.SetInt(key, value);
        }
    }

    public static void SetString(string key, string value, bool local = false)
    {
        if (local)
        {
            LocalPrefs.SetString(key, value);
        }
        else
        {
            PlayerPrefs.SetString(key, value);
        }
    }

    public static void DeleteKey(string key, bool local = false)
    {
        if (local)
        {
            LocalPrefs.DeleteKey(key);
        }
        else
        {
            PlayerPrefs.DeleteKey(key);
        }
    }

    /// <summary>
    /// There is no default here, so each caller must name the store to wipe; the other store is
    /// left untouched.
    /// </summary>
    public static void DeleteAll(bool local)
    {
        if (local)
        {
            LocalPrefs.DeleteAll();
        }
        else
        {
            PlayerPrefs.DeleteAll();
        }
    }
}
