using System;
using UnityEngine;

/// <summary>
/// One entry of ZalnoviaScreenManager's screen, popup and overlay arrays: the enum name of the UI,
/// the Resources path of its prefab and its resource index (see ZalnoviaScreenManager's
/// EnumToResourceIndex), as set in the inspector; and at run time its instance once loaded.
/// </summary>
[Serializable]
public class ScreenResource
{
    /// <summary>
    /// The A/B test group of the player, which picks test variants of the UI and the FTUE.
    /// </summary>
    public enum ABGroup
    {
        A = 0,
        B = 1,
    }

    [SerializeField]
    private string m_id;

    [SerializeField]
    private string m_prefabPath;

    [SerializeField]
    private int m_resourceIndex = -1;

    [SerializeField]
    private bool m_prewarm;

    [NonSerialized]
    private ZalnoviaScreenBase m_instance;

    [NonSerialized]
    private bool m_loadRequested;

    public static ABGroup ABTestingGroup { get; set; }

    public string ID
    {
        get { return m_id; }
    }

    public string PrefabPath
    {
        get { return m_prefabPath; }
    }

    public int ResourceIndex
    {
        get { return m_resourceIndex; }
    }

    public bool Prewarm
    {
        get { return m_prewarm; }
    }

    public ZalnoviaScreenBase Instance
    {
        get { return m_instance; }
        set { m_instance = value; }
    }

    public bool LoadRequested
    {
        get { return m_loadRequested; }
        set { m_loadRequested = value; }
    }
}
