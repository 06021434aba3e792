using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("Booted game")]
public class BootTests
{
    private readonly BootedGame m_game;

    public BootTests(BootedGame game)
    {
        m_game = game;
    }

    [Fact]
    public void TheGameBootsToTheHomeScreenSignedInWithTheSyncedAccount()
    {
        Assert.Null(m_game.BootFailure);
        Assert.True(Game.IsLoaded);
        Assert.Equal(ScreenNames.HomeScreen, m_game.Scene.ScreenManager.CurrentScreen.ScreenName);

        // The sign-in chain ends logged in as the user the server knows, and the sync put that
        // user's currencies in the session.
        var user = (IDictionary<string, object>)m_game.Request("api/game/sync")["user"];
        ZalnoviaBackend backend = ZalnoviaBackend.Get;
        Assert.True(backend.IsLoggedIn);
        Assert.Equal((string)user["zalnoviaId"], backend.UserId);
        Assert.Equal((long)user["softCurrency"], Game.SessionState.SoftCurrency);
        Assert.Equal((long)user["hardCurrency"], Game.SessionState.PremiumCurrency);
    }

    [Fact]
    public void AServerErrorIsRetriedWhileAForbiddenRequestFails()
    {
        m_game.Server.FailPath("api/user/timesync", 503, 2);
        Assert.NotNull(m_game.Request("api/user/timesync", null, out int failure));
        Assert.Equal(0, failure);

        m_game.Server.FailPath("api/user/timesync", 403, 1);
        Assert.Null(m_game.Request("api/user/timesync", null, out failure));
        Assert.Equal(403, failure);

        m_game.Server.FailPath("api/user/timesync", 503, 5);
        Assert.Null(m_game.Request("api/user/timesync", null, out failure, 2));
        Assert.Equal(503, failure);
    }

    [Fact]
    public void TheSaveRoundTripsThroughItsFile()
    {
        Save save = ZalnoviaSaveManager<Save>.Current;
        save.m_leagueRaceCount = 7;
        ZalnoviaSaveManager<Save>.SaveLocal(Game.k_saveName);
        save.m_leagueRaceCount = 0;

        Assert.True(ZalnoviaSaveManager<Save>.LoadLocal(Game.k_saveName));
        Assert.Equal(7, ZalnoviaSaveManager<Save>.Current.m_leagueRaceCount);

        // In the background: written once, and said once.
        int completions = 0;
        Action<bool> completed = saved => completions++;
        ZalnoviaSaveManager<Save>.AsyncSaveComplete += completed;
        ZalnoviaSaveManager<Save>.Current.m_leagueRaceCount = 9;
        ZalnoviaSaveManager<Save>.SaveLocalAsync(Game.k_saveName);
        m_game.RunFramesUntil(() => completions > 0);
        m_game.RunFrames(20);
        ZalnoviaSaveManager<Save>.AsyncSaveComplete -= completed;
        Assert.Equal(1, completions);
        Assert.True(ZalnoviaSaveManager<Save>.LoadLocal(Game.k_saveName));
        Assert.Equal(9, ZalnoviaSaveManager<Save>.Current.m_leagueRaceCount);
    }
}
