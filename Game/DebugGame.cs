/*
 * Adds a "Game" section to the debug panel, with buttons to restart, wipe all saved data, cycle
 * the loadout override, open the rate popup, send a test local notification and start autoplay,
 * plus an optional power readout drawn on screen. Start registers RenderDebugPanel as the
 * section's draw callback, and OnDestroy removes it under the same name. Clearing data runs as a
 * coroutine hosted on the Game singleton. The power toggle set from the panel is the only flag
 * OnGUI reads to decide whether to draw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using QuaroLia;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DebugGame : MonoBehaviour
{
    private Stopwatch m_gcCountStopwatch = new Stopwatch();
    public static float m_bootTime;
    /// <summary>
    /// Set only by the panel toggle; while false, OnGUI returns before touching the loadout.
    /// </summary>
    private bool m_showPowerLevel = false;

    void Start()
    {
        // The section name "Game" must match the one passed to UnregisterSection in OnDestroy.
        DebugPanel.RegisterSection("Game", 1, RenderDebugPanel);
        m_gcCountStopwatch.Start();
    }

    void OnDestroy()
    {
        // Workaround for tear down sequence
        if (!ZalnoviaSingleton<DebugPanel>.Exists) return;

        DebugPanel.UnregisterSection("Game");
    }

    public static void ClearSave()
    {
        // A static method has no MonoBehaviour of its own, so the coroutine runs on the Game
        // singleton, which must exist when this is called.
        ZalnoviaSingleton<Game>.Get.StartCoroutine(DelayedClearSave());
    }

    public static IEnumerator DelayedClearSave()
    {
        //we need to wait 1 frame here or things break in beta
        yield return null;
        
        // The save slot is reset and written before prefs, stats and tokens are wiped, and
        // Game.Restart runs last, so the restarted game starts from the cleared state.
        DebugPanel.Close();
        ZalnoviaSaveManager<Save>.ResetLocal("save");
        SaveManager.Save();

        ZalnoviaPlayerPrefs.DeleteAll(true);
        ZalnoviaPlayerPrefs.LocalPrefs.Save(true);
        PlayerPrefs.DeleteAll();
        AnalyticsCollector.ClearStats();
        ZalnoviaBackend_RESTAPI.DeleteTokens();
        Game.FTUE.EquipDefaultCards();
        Game.FTUE.Hide();
        Game.Restart();
    }

    public void RenderDebugPanel()
    {
        GUILayout.BeginVertical();
        GUILayout.Space(5.0f);
        Button("Restart Game", Game.Restart);
        Button("Clear Save", () => ClearSave());
        Button("Reset WTE Promotion", () => BackendAPI.Debug_ChangeRewardedAds(0));
        // The label shows the current override. Each press moves to the next enum value and wraps
        // from Max back to Normal.
        Button($"Override Car Loadouts: {FakeServer.ForceLoadout}", () =>
        {
            if (FakeServer.ForceLoadout == FakeServer.LoadoutOverride.Max)
            {
                FakeServer.ForceLoadout = FakeServer.LoadoutOverride.Normal;
            }
            else
            {
                FakeServer.ForceLoadout = FakeServer.ForceLoadout + 1;
            }
        });

        Button("Show Rate Game Popup", () =>
        {
            // Clearing the reward flag before opening lets the popup act as if its reward had
            // never been claimed.
            ZalnoviaSaveManager<Save>.Current.m_didGetRatePopupReward = false;
            ZalnoviaScreenManager.OpenPopup(PopupNames.RateTheGamePopup);
            DebugPanel.Close();
        });
        if (GUILayout.Button("Test Notification"))
        {
            var keyValuePairs = new Dictionary<string, string>(2)
            {
                {"smallIcon", "small_icon"},
                {"largeIcon", "large_icon"}
            };
            // The dictionary sends the small and large icon names along as extra data with the
            // notification.
            ZalnoviaNotifications.AddLocalNotification("Test", "Test", "Test", 5L,
                keyValuePairs);
        }
        
        Button("Toggle Power Level", () => m_showPowerLevel = !m_showPowerLevel);
        // Each press sets LogResults to true and adds another DebugAutoplayer to the object named
        // "Game". Nothing here turns either of them off again.
        Button("Toggle Logs & Autoplay", () =>
        {
            ClientToServerNetworkLogger.LogResults = true;
            GameObject.Find("Game").AddComponent<DebugAutoplayer>();
            DebugPanel.Close();
        });

        // The login and association labels are skipped when no Game singleton exists.
        if (ZalnoviaSingleton<Game>.Exists)
        {
            GUILayout.Label("Facebook Logged In: " + ZalnoviaSingleton<ZalnoviaSocial>.Get.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eFacebook));
            GUILayout.Label("Facebook Associated: " + ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eFacebook));           
        }
        GUILayout.EndVertical();
    }

    public void MeasureBaseLevelGC()
    {
        var gcCountStopwatch = new Stopwatch();
        GC.Collect();
        gcCountStopwatch.Start();
        for (int i = 0; i < 100; i++)
        {
            GC.Collect();
        }
        gcCountStopwatch.Stop();
    }

    /// <summary>
    /// GUILayout.Button returns true only during the GUI pass in which the click happens, so action
    /// runs once per click.
    /// </summary>
    void Button(string label, Action action)
    {
        if (GUILayout.Button(label))
        {
            action();
        }
    }

    void OnGUI()
    {
        if (!m_showPowerLevel)
        {
            return;
        }

        // The total is car plus both drivers. For example, drivers 25 and 30 with car 40 draw
        // "Power: 25+30+40=95", with 95 in bold through rich text.
        TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();
        var carPower = loadout.GetCarPowerLevel();
        var driver1Power = loadout.Driver1.PowerLevel;
        var driver2Power = loadout.Driver2.PowerLevel;
        var totalPower = carPower + driver1Power + driver2Power;

        // A new style is copied from the label skin on each call, so the larger font and rich text
        // don't change the shared skin.
        GUIStyle style = new GUIStyle(GUI.skin.label);
        style.fontSize = 28;
        style.richText = true;
        GUI.Label(new Rect(120, 12, 300, 80),
            string.Format("Power: {0}+{1}+{2}=<b>{3}</b>", driver1Power, driver2Power, carPower, totalPower), style);
    }
}
