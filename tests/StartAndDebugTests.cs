/*
 * Holds two unrelated groups. DebugPanelTests uses the shared booted game to open the debug panel
 * with three touches, restart through it, and check that the same gesture closes the panel again.
 * StartTests needs no booted game: one runs the host with -reset on a temporary data folder and
 * reads the save back. The other reflects over the integration assembly to find each integration's
 * single instance, as the plugin reads them.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Soomla.Traceback;
using UnityEngine;
using Xunit;

/// <summary>
/// The debug panel of the development build, in the booted game.
/// </summary>
[Collection("Booted game")]
public class DebugPanelTests
{
    private readonly BootedGame m_game;

    public DebugPanelTests(BootedGame game)
    {
        m_game = game;
    }

    [Fact]
    public void AThreeFingerTapOpensThePanelWhoseRestartBootsTheGameAgain()
    {
        m_game.Home();
        Game before = m_game.Scene.Game;
        Assert.True(DebugPanel.Exists);
        // Three touches followed by one frame must open the panel; the same steps at the end must
        // close it.
        Input.StandInTouch(3);
        m_game.RunFrames(1);
        Assert.True(DebugPanel.IsOpen);

        GUILayout.StandInPress("Restart Game");
        m_game.RunFrames(1);
        // The restart must boot again with a null result and a new Game object, and end on home.
        Assert.Null(m_game.Scene.RunUntilBooted(36000));
        Assert.NotSame(before, m_game.Scene.Game);
        Assert.Equal(ScreenNames.HomeScreen, m_game.Scene.ScreenManager.CurrentScreen.ScreenName);

        Input.StandInTouch(3);
        m_game.RunFrames(1);
        Assert.False(DebugPanel.IsOpen);
    }
}

/// <summary>
/// The start's command line, and the integration the Traceback plugin reads.
/// </summary>
public class StartTests
{
    [Fact]
    public void TheStartWithResetBeginsFromACleanSave()
    {
        // A unique temporary folder, so no earlier run's save can affect this one.
        string data = Path.Combine(Path.GetTempPath(), "game-reset-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        // A save with a non-zero race count. After the host runs with -reset, the same file must
        // hold 0.
        File.WriteAllText(Path.Combine(data, "save.dat"), "{\"m_leagueRaceCount\":7}");
        BootedGame.RunHost(data, "-reset");

        Assert.Equal(0, (int)JObject.Parse(File.ReadAllText(Path.Combine(data, "save.dat")))["m_leagueRaceCount"]);
    }

    [Fact]
    public void ThePluginFindsTheAppLovinIntegrationWithItsVersionAndDependencies()
    {
        // As the plugin reads its integrations: each subclass's one instance.
        NativeTracebackIntegration[] integrations = typeof(NativeTracebackIntegration).Assembly.GetTypes()
            .Where(type => type.IsSubclassOf(typeof(NativeTracebackIntegration)))
            .Select(type => (NativeTracebackIntegration)type.GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
            .ToArray();

        // Each subclass's static non-public Instance property is read with a null target, since it
        // is static. Single both requires exactly one integration and returns it for the checks.
        NativeTracebackIntegration appLovin = Assert.Single(integrations);
        Assert.Equal("applovin", appLovin.GetIntegrationName());
        Assert.Equal("AppLovin", appLovin.GetIntegrationDisplayName());
        Assert.Equal("4.1.3", appLovin.GetIntegrationVersion());
        // The integration must list exactly two dependencies.
        Assert.Equal(2, appLovin.GetDependencies().Length);
    }
}
