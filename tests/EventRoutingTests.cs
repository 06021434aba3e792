using System;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Events routed through EventRouter.Global to the game's own subscribers, in the booted game.
/// </summary>
[Collection("Booted game")]
public class EventRoutingTests
{
    private readonly BootedGame m_game;

    public EventRoutingTests(BootedGame game)
    {
        m_game = game;
    }

    [Fact]
    public void ARoutedEventReachesItsSubscribersWithItsParameterAndNotAfterTheyUnsubscribe()
    {
        // The screen manager opens the screen the event names.
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.FootageCaptureScreen);
        m_game.RunFramesUntil(() => m_game.Scene.ScreenManager.CurrentScreen.ScreenName == ScreenNames.FootageCaptureScreen);
        Assert.Equal(ScreenNames.FootageCaptureScreen, m_game.Scene.ScreenManager.CurrentScreen.ScreenName);
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, ScreenNames.HomeScreen);
        m_game.RunFramesUntil(() => m_game.Scene.ScreenManager.CurrentScreen.ScreenName == ScreenNames.HomeScreen);

        // The rival's name label follows RivalInfoUpdated until it is destroyed.
        var label = new GameObject("RivalName", typeof(ZalnoviaText), typeof(RaceRivalName));
        EngineHost.RunFrame();
        Game.Get.RivalProfile.SetUser("Rival One", 3, string.Empty);
        EventRouter.Global.RouteEvent(MultiplayerEventCode.RivalInfoUpdated);
        Assert.Equal("Rival One", label.GetComponent<ZalnoviaText>().text);

        ZalnoviaText text = label.GetComponent<ZalnoviaText>();
        UnityEngine.Object.DestroyImmediate(label.GetComponent<RaceRivalName>());
        Game.Get.RivalProfile.SetUser("Rival Two", 5, string.Empty);
        EventRouter.Global.RouteEvent(MultiplayerEventCode.RivalInfoUpdated);
        Assert.Equal("Rival One", text.text);
        UnityEngine.Object.DestroyImmediate(label);
    }

    [Fact]
    public void APersistentBootEventReachesASubscriberThatComesLater()
    {
        // BOOT_PlatformInitialized was routed during boot; a match-making manager made now still
        // receives it and takes the race server's host from its setting.
        Environment.SetEnvironmentVariable("GAME_RACE_SERVER_HOST", "127.0.0.1");
        var manager = new GameObject("LateMatchMaking").AddComponent<MatchMakingManager>();

        FieldInfo host = typeof(MatchMakingManager).GetField("m_remoteAddress", BindingFlags.Instance | BindingFlags.NonPublic);
        Assert.Equal("127.0.0.1", host.GetValue(manager));
        UnityEngine.Object.DestroyImmediate(manager.gameObject);
    }
}
