using System;

/// <summary>
/// The in-game debug panel. This build has none: nothing creates it, so Exists stays false and
/// the sections registered with it are never drawn.
/// </summary>
public class DebugPanel : ZalnoviaSingleton<DebugPanel>
{
    public static bool IsOpen
    {
        get { return false; }
    }

    public static void RegisterSection(string name, int order, Action render)
    {
    }

    public static void UnregisterSection(string name)
    {
    }

    public static void Close()
    {
    }
}
