/*
 * Keeps settings in memory as string pairs, loaded once by the constructor from the file at
 * BuildPath(name). Every change goes through Changed, which rewrites the whole file when
 * saveOnChange is set; otherwise the file changes only when Save is called. Escape and Unescape
 * keep each key and value on a single line.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Key-value settings kept in a file of their own under the persistent data folder. The file is
/// the entry count on its first line, then each key and its value on a line each.
/// </summary>
public class Prefs
{
    private readonly string m_path;
    private readonly bool m_saveOnChange;
    private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

    public Prefs(string name, bool saveOnChange)
    {
        m_path = BuildPath(name);
        m_saveOnChange = saveOnChange;
        Load();
    }

    public static string BuildPath(string name)
    {
        return Path.Combine(Application.persistentDataPath, name);
    }

    public int Count
    {
        get { return m_values.Count; }
    }

    public string GetString(string key, string defaultValue)
    {
        return m_values.TryGetValue(key, out string value) ? value : defaultValue;
    }

    public int GetInt(string key, int defaultValue)
    {
        // A missing key and a stored value that doesn't parse as an int both return the default.
        return m_values.TryGetValue(key, out string value) && int.TryParse(value, out int result) ? result : defaultValue;
    }

    public void SetString(string key, string value)
    {
        // A null value is stored as an empty string, so the escaping in Save always receives a
        // string.
        m_values[key] = value ?? string.Empty;
        Changed();
    }

    public void SetInt(string key, int value)
    {
        m_values[key] = value.ToString();
        Changed();
    }

    public void DeleteKey(string key)
    {
        // Only removing a key that was present causes a save.
        if (m_values.Remove(key))
        {
            Changed();
        }
    }

    public void DeleteAll()
    {
        m_values.Clear();
        Changed();
    }

    /// <summary>
    /// Writes the file; with force it is written even when nothing was set since it was read.
    /// </summary>
    public void Save(bool force)
    {
        var text = new StringBuilder();
        text.Append(m_values.Count).Append('\n');
        foreach (KeyValuePair<string, string> pair in m_values)
        {
            text.Append(Escape(pair.Key)).Append('\n').Append(Escape(pair.Value)).Append('\n');
        }
        // Makes sure the file's folder exists before writing, because WriteAllText does not create
        // folders.
        Directory.CreateDirectory(Path.GetDirectoryName(m_path));
        File.WriteAllText(m_path, text.ToString());
    }

    private void Changed()
    {
        if (m_saveOnChange)
        {
            Save(true);
        }
    }

    private void Load()
    {
        if (!File.Exists(m_path))
        {
            return;
        }
        string[] lines = File.ReadAllText(m_path).Split('\n');
        // A count that can't be read parses as 0, and then nothing is loaded.
        int.TryParse(lines[0].Trim(), out int count);
        for (int i = 0; i < count && 2 * i + 2 < lines.Length; i++)
        {
            m_values[Unescape(lines[2 * i + 1])] = Unescape(lines[2 * i + 2]);
        }
    }

    private static string Escape(string value)
    {
        return value.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
    }

    private static string Unescape(string value)
    {
        var text = new StringBuilder();
        for (int i = 0; i < value.Length; i++)
        {
            if (value[i] == '\\' && i + 1 < value.Length)
            {
                char next = value[++i];
                // A backslash before any other character yields that character, so a doubled
                // backslash becomes one. A backslash at the very end is kept as it is.
                text.Append(next == 'n' ? '\n' : next == 'r' ? '\r' : next);
            }
            else
            {
                text.Append(value[i]);
            }
        }
        return text.ToString();
    }
}
