/*
 * Wraps a string-keyed dictionary of loosely typed values and reads entries back as specific types
 * with fallbacks. Each typed getter returns the caller's default when the dictionary is null, the
 * key is missing or the value is null. Otherwise it unboxes directly when the stored type matches
 * exactly, and uses Convert.ChangeType when it doesn't. A FormatException from conversion is
 * logged and leaves the default in place. The wrapped dictionary can be swapped through Data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResponseHelper
{
    /// <summary>
    /// This may be null, and each reader treats that the same as an empty dictionary.
    /// </summary>
    private IDictionary<string, object> m_data;

    public ResponseHelper(IDictionary<string, object> data) {
        m_data = data;
    }

    public int GetInt(string key, int def = 0) {
        const string typeString = "int";
        var val = def;
        try {
            object obj;
            if (m_data != null && m_data.TryGetValue(key, out obj) && obj != null) {
                // A long 42 or the string "42" goes through Convert.ChangeType and becomes 42.
                // Only FormatException is caught, so an out-of-range value throws
                // OverflowException to the caller.
                if (obj.GetType() == typeof(int)) val = (int)obj;
                else val = (int)Convert.ChangeType(obj, typeof(int));
            }
        }
        catch (FormatException e) {
            Debug.LogError(String.Format("'{0}' could not be converted into an " + typeString + ".", key));
            Debug.LogException(e);
        }
        return val;
    }

    public float GetFloat(string key, float def = 0) {
        const string typeString = "float";
        var val = def;
        try {
            object obj;
            if (m_data != null && m_data.TryGetValue(key, out obj) && obj != null) {
                // A double 1.5 converts to 1.5f. The string "abc" throws FormatException, which is
                // logged, and def is returned.
                if (obj.GetType() == typeof(float)) val = (float)obj;
                else val = (float)Convert.ChangeType(obj, typeof(float));
            }
        }
        catch (FormatException e) {
            Debug.LogError(String.Format("'{0}' could not be converted into a " + typeString + ".", key));
            Debug.LogException(e);
        }
        return val;
    }

    public bool GetBool(string key, bool def = false) {
        const string typeString = "bool";
        var val = def;
        try {
            object obj;
            if (m_data != null && m_data.TryGetValue(key, out obj) && obj != null) {
                // Convert accepts strings such as "true" or "False" and numbers, where any
                // non-zero value becomes true.
                if (obj.GetType() == typeof(bool)) val = (bool)obj;
                else val = (bool)Convert.ChangeType(obj, typeof(bool));
            }
        }
        catch (FormatException e) {
            Debug.LogError(String.Format("'{0}' could not be converted into a " + typeString + ".", key));
            Debug.LogException(e);
        }
        return val;
    }

    public string GetString(string key, string def = "") {
        const string typeString = "string";
        var val = def;
        try {
            object obj;
            if (m_data != null && m_data.TryGetValue(key, out obj) && obj != null) {
                // Other values are turned into text through Convert.ChangeType, so the int 7
                // becomes "7".
                if (obj.GetType() == typeof(string)) val = (string)obj;
                else val = (string)Convert.ChangeType(obj, typeof(string));
            }
        }
        catch (FormatException e) {
            Debug.LogError(String.Format("'{0}' could not be converted into a " + typeString + ".", key));
            Debug.LogException(e);
        }
        return val;
    }

    public DateTime GetDateTime(string key, DateTime def = default(DateTime)) {
        const string typeString = "DateTime";
        var val = def;
        // With no default supplied, the fallback becomes default(DateTime) passed through
        // ToUniversalTime. A supplied default is kept as given.
        if (val == default(DateTime)) {
            def = default(DateTime).ToUniversalTime();
        }
        val = def;
        try {
            object obj;
            if (m_data != null && m_data.TryGetValue(key, out obj) && obj != null) {
                if (obj.GetType() == typeof(DateTime)) val = (DateTime)obj;
                else val = (DateTime)Convert.ChangeType(obj, typeof(DateTime));
            }
        }
        catch (FormatException e) {
            Debug.LogError(String.Format("'{0}' could not be converted into a " + typeString + ".", key));
            Debug.LogException(e);
        }
        // Whether read or defaulted, the result always passes through ToUniversalTime, so a Local
        // or Unspecified value is shifted to UTC.
        return val.ToUniversalTime();
    }

    public List<T> GetList<T>(string key) {
        // This always returns a new list, which is empty when the key is missing or null, so
        // callers can change it without touching m_data.
        var list = new List<T>();
        try {
            object obj;
            if (m_data != null && m_data.TryGetValue(key, out obj) && obj != null) {
                if (obj.GetType() == typeof(List<T>)) list.AddRange((List<T>)obj);
                else {
                    // A value that isn't exactly List<T> is cast to List<object>. Each item is
                    // then converted to T, with a direct cast tried if conversion throws. For
                    // example, ints 1 and 2 read as List<float> give 1f and 2f.
                    var items = (List<object>)obj;
                    for (int i = 0; i < items.Count; i++) {
                        try {
                            list.Add((T)Convert.ChangeType(items[i], typeof(T)));
                        }
                        catch (Exception) {
                            list.Add((T)items[i]);
                        }
                    }
                }
            }
        }
        catch (FormatException e) {
            Debug.LogError(String.Format("'{0}' could not be converted into a List of type '" + typeof(T) + "'.", key));
            Debug.LogException(e);
        }
        return list;
    }

    public IDictionary<string, object> GetDictionary(string key) {
        object obj;
        IDictionary<string, object> dict;
        if (m_data != null && m_data.TryGetValue(key, out obj) && obj != null && obj is IDictionary<string, object>) {
            // The nested dictionary is copied, so edits to the result leave m_data unchanged. A
            // missing key or a non-dictionary value gives an empty dictionary.
            dict = new Dictionary<string, object>((IDictionary<string, object>)obj);
        }
        else dict = new Dictionary<string, object>();
        return dict;
    }

    public bool ContainsKey(string key) {
        // This is true even when the key maps to null, while the getters treat a null value as
        // missing.
        return m_data != null && m_data.ContainsKey(key);
    }

    /// <summary>
    /// Setting this changes what every later getter reads, and null is allowed.
    /// </summary>
    public IDictionary<string, object> Data {
        get { return m_data; }
        set { m_data = value; }
    }
}
