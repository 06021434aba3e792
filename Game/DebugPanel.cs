using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game debug panel of a development build: the sections the game's parts register, drawn
/// in their order while the panel is open. A tap with three fingers opens it, and closes it.
/// </summary>
public class DebugPanel : ZalnoviaSingleton<DebugPanel>
{
    private const int k_fingersToOpen = 3;

    private class Section
    {
        public string Name;
        public int Order;
        public Action Render;
    }

    private readonly List<Section> m_sections = new List<Section>();
    private bool m_isOpen;

    public static bool IsOpen
    {
        get { return Exists && Get.m_isOpen; }
    }

    /// <summary>
    /// Sections of the same order are drawn in the order they were registered.
    /// </summary>
    public static void RegisterSection(string name, int order, Action render)
    {
        if (!Exists)
        {
            return;
        }
        List<Section> sections = Get.m_sections;
        int index = sections.FindIndex(section => section.Order > order);
        sections.Insert(index < 0 ? sections.Count : index, new Section { Name = name, Order = order, Render = render });
    }

    public static void UnregisterSection(string name)
    {
        if (Exists)
        {
            Get.m_sections.RemoveAll(section => section.Name == name);
        }
    }

    public static void Close()
    {
        if (Exists)
        {
            Get.m_isOpen = false;
        }
    }

    private void Awake()
    {
        EventRouter.Global.RoutePersistentEvent(BootCodes.BOOT_DebugPanelInitialized);
    }

    private void Update()
    {
        if (Input.touchCount >= k_fingersToOpen && Input.GetTouch(k_fingersToOpen - 1).phase == TouchPhase.Began)
        {
            m_isOpen = !m_isOpen;
        }
    }

    private void OnGUI()
    {
        if (!m_isOpen)
        {
            return;
        }
        GUILayout.BeginVertical();
        // A section's button may restart the game, which unregisters sections as it goes.
        foreach (Section section in m_sections.ToArray())
        {
            if (m_isOpen && m_sections.Contains(section))
            {
                GUILayout.Label(section.Name);
                section.Render();
            }
        }
        GUILayout.EndVertical();
    }
}
