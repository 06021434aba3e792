using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps what happened on a race connection and writes it to the device when asked
/// (persistentDataPath/NetworkLogs/&lt;match&gt;.log); race results go to RaceResults.log while
/// LogResults is on.
/// </summary>
public class ClientToServerNetworkLogger
{
    /// <summary>
    /// Set from the debug menu.
    /// </summary>
    public static bool LogResults;

    private readonly List<string> m_lines = new List<string>();
    private readonly string m_name;

    public ClientToServerNetworkLogger(string name)
    {
        m_name = name;
    }

    /// <summary>
    /// May be called from the networking thread.
    /// </summary>
    public void AddLog(string line)
    {
        lock (m_lines)
        {
            m_lines.Add(DateTime.UtcNow.ToString("HH:mm:ss.fff") + " " + line);
        }
    }

    /// <summary>
    /// Appends the lines kept so far to the match's log file and forgets them.
    /// </summary>
    public void WriteLogs()
    {
        string[] lines;
        lock (m_lines)
        {
            lines = m_lines.ToArray();
            m_lines.Clear();
        }

        string folder = Path.Combine(Application.persistentDataPath, "NetworkLogs");
        Directory.CreateDirectory(folder);
        File.AppendAllLines(Path.Combine(folder, m_name + ".log"), lines);
    }

    public void WriteRaceResults(int racesFinished, bool won)
    {
        AddLog(string.Format("Race {0} finished: {1}", racesFinished, won ? "won" : "lost"));
        if (LogResults)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.AppendAllText(Path.Combine(Application.persistentDataPath, "RaceResults.log"),
                string.Format("{0:u},{1},{2}{3}", DateTime.UtcNow, racesFinished, won ? "win" : "loss", Environment.NewLine));
        }
    }
}
