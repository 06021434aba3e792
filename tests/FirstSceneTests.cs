/*
 * Drives the booted game that the xUnit collection shares between these tests. Each test first
 * returns to home, then acts through clicks, taps or forced server failures. It then checks the
 * screen manager, the popups and the exceptions logged after the count it took at its start.
 * Because the game instance outlives each test, exception checks skip earlier entries rather than
 * expect an empty log. The restart test leaves a freshly booted game behind for later tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// What every screen shares, in the booted game: the bars and the moves between the main
/// screens, the server's forced answers and their popups, the restart.
/// </summary>
[Collection("Booted game")]
public class FirstSceneTests
{
    private readonly BootedGame m_game;

    public FirstSceneTests(BootedGame game)
    {
        m_game = game;
    }

    /// <summary>
    /// Opens the bottom bar and reads its private button field by name. The NotNull assertion stops
    /// the test here when no bar is open, rather than handing null to BootedGame.Field.
    /// </summary>
    private ZalnoviaButton BottomBarButton(string name)
    {
        UIBottomBar bar = m_game.Open<UIBottomBar>();
        Assert.NotNull(bar);
        return BootedGame.Field<ZalnoviaButton>(bar, name);
    }

    [Fact]
    public void TheBootLogsNoException()
    {
        Assert.Null(m_game.BootFailure);
        Assert.Empty(m_game.BootExceptions);
    }

    [Fact]
    public void TheBottomBarMovesBetweenHomeCardsAndStoreEachWithItsBars()
    {
        m_game.Home();
        // Exceptions is a running log kept across tests, so only the entries after this count
        // belong to this test.
        int logged = m_game.Exceptions.Count;
        ZalnoviaScreenManager screens = m_game.Scene.ScreenManager;
        // Cards, then store, then home: every button is pressed from a screen other than its own
        // target, and the walk ends back on home. The three bars must stay open after each move.
        foreach ((string button, ScreenNames screen) in new[]
        {
            ("m_buttonCards", ScreenNames.CardsScreen), ("m_buttonStore", ScreenNames.StoreScreen), ("m_buttonHome", ScreenNames.HomeScreen)
        })
        {
            m_game.Click(BottomBarButton(button));
            Assert.Equal(screen, screens.CurrentScreen.ScreenName);
            Assert.True(screens.IsOverlayOpen(OverlayNames.TopBar));
            Assert.True(screens.IsOverlayOpen(OverlayNames.PlayerBar));
            Assert.True(screens.IsOverlayOpen(OverlayNames.BottomBar));
        }
        Assert.Empty(m_game.Exceptions.Skip(logged));
    }

    [Fact]
    public void AnUpgradeRequiredAnswerShowsItsPopupWhoseYesOpensTheStorePage()
    {
        var urls = new List<string>();
        // Keeps the text after the "Application.OpenURL: " prefix of any log message that carries
        // it. The test later expects exactly one such text.
        Application.LogCallback opened = (message, stackTrace, type) =>
        {
            if (message.StartsWith("Application.OpenURL: "))
            {
                urls.Add(message.Substring("Application.OpenURL: ".Length));
            }
        };
        m_game.Home();
        // Forces the next timesync answer to be HTTP 426, Upgrade Required, and the request on the
        // next line provokes it. The popup appears only after some frames, hence the loop.
        m_game.Server.FailPath("api/user/timesync", 426, 1);
        Game.NetworkRequest("api/user/timesync", null);
        m_game.RunFramesUntil(() => m_game.Open<UIYesNoPopup>() != null);

        UIYesNoPopup popup = m_game.Open<UIYesNoPopup>();
        Assert.NotNull(popup);
        // The header label must hold the localisation key's name.
        Assert.Equal(nameof(LocalisationKeys.POPUP_UPDATE_REQUIRED_TITLE), Label(popup, "m_headerLabel"));
        // The callback is attached only around the tap and removed in finally. A failing tap
        // therefore never leaves it on the global log event for later tests.
        Application.logMessageReceived += opened;
        try
        {
            m_game.Tap(popup, nameof(UIYesNoPopup.PressYes));
        }
        finally
        {
            Application.logMessageReceived -= opened;
        }
        // Exactly one URL must have been opened: the store page prefix followed by this
        // application's identifier.
        Assert.Equal(new[] { "market://details?id=" + Application.identifier }, urls);
        // The yes press must also close the popup.
        Assert.False(m_game.Scene.ScreenManager.IsPopupOpen(PopupNames.YesNoPopup));
    }

    /// <summary>
    /// Reads the text of a named ZalnoviaTextPro field of the popup. The tests compare it with
    /// nameof of a localisation key.
    /// </summary>
    private static string Label(UIYesNoPopup popup, string label)
    {
        return BootedGame.Field<ZalnoviaTextPro>(popup, label).text;
    }

    [Fact]
    public void ABannedAnswerShowsItsPopupWhoseOkRestartsIntoASecondBootWithTheSameAccount()
    {
        m_game.Home();
        int logged = m_game.Exceptions.Count;
        string userId = ZalnoviaBackend.Get.UserId;
        Game before = m_game.Scene.Game;
        // HTTP 403, Forbidden, is the forced answer that must bring up the banned popup.
        m_game.Server.FailPath("api/user/timesync", 403, 1);
        Game.NetworkRequest("api/user/timesync", null);
        m_game.RunFramesUntil(() => m_game.Open<UIYesNoPopup>() != null);

        UIYesNoPopup popup = m_game.Open<UIYesNoPopup>();
        Assert.NotNull(popup);
        Assert.Equal(nameof(LocalisationKeys.POPUP_USER_BANNED_TITLE), Label(popup, "m_headerLabel"));
        Assert.Equal(nameof(LocalisationKeys.POPUP_USER_BANNED_CONTENT), Label(popup, "m_textLabel"));
        // The popup's OK is its yes action, called here directly rather than through a tap.
        popup.PressYes();

        // OK starts a second boot, whose RunUntilBooted result must be null. The next checks
        // demand a new Game object, the same one as the singleton, back on home and with the
        // unchanged user id.
        Assert.Null(m_game.Scene.RunUntilBooted(36000));
        Assert.NotSame(before, m_game.Scene.Game);
        Assert.Same(m_game.Scene.Game, ZalnoviaSingleton<Game>.Get);
        Assert.Equal(ScreenNames.HomeScreen, m_game.Scene.ScreenManager.CurrentScreen.ScreenName);
        Assert.Equal(userId, ZalnoviaBackend.Get.UserId);
        // The second boot syncs once: the content's three divisions, not twice over.
        Assert.Equal(3, Game.LeaderboardManager.NumberOfDivisions);
        // Only one screen manager may exist after the restart, so the first boot's objects must be
        // gone.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ZalnoviaScreenManager>());
        Assert.Empty(m_game.Exceptions.Skip(logged));
    }
}
