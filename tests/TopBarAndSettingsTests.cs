/*
 * Taps through the top bar, the store and the settings and reward popups of the shared booted
 * game. TopBar reads both currency labels. SetCurrencies changes the server's balances and then
 * requests storecontent, after which the labels already show the new values. StoreTile finds a
 * store tile by its entry id. Tests that change currencies or settings put the earlier values back
 * before they end.
 */
using System.Collections.Generic;
using System.Linq;
using UI.Screens;
using UnityEngine;
using Xunit;

/// <summary>
/// The top bar's currencies and its settings popup by tapping, in the booted game.
/// </summary>
[Collection("Booted game")]
public class TopBarAndSettingsTests
{
    private const string k_coinsPackEntry = "5e000000-0000-4000-8000-000000000001";
    private const string k_rapidEngineEntry = "5e000000-0000-4000-8000-000000000005";
    private const string k_goldCrateEntry = "5e000000-0000-4000-8000-000000000006";

    private readonly BootedGame m_game;

    public TopBarAndSettingsTests(BootedGame game)
    {
        m_game = game;
        // xUnit builds a new instance of the class for each test, so this Home runs before every
        // test here.
        m_game.Home();
    }

    private string[] TopBar()
    {
        UITopBar bar = m_game.Open<UITopBar>();
        // Soft first, then premium, the order every expected array in these tests uses.
        return new[] { "m_softCurrencyLabel", "m_premiumCurrencyLabel" }.Select(label => BootedGame.Field<ZalnoviaTextPro>(bar, label).text).ToArray();
    }

    private void SetCurrencies(int soft, int hard)
    {
        m_game.Server.SetCurrencies(soft, hard);
        // The storecontent request is what the tests rely on to bring the new balances into the
        // session before the labels are read.
        m_game.Request("api/game/storecontent");
    }

    private UIStoreItem StoreTile(string entryId)
    {
        // Each tile's private item field holds its store entry. Single fails when no tile, or more
        // than one, carries the id.
        return m_game.Open<UIStoreScreen>().GetComponentsInChildren<UIStoreItem>().Single(tile => BootedGame.Field<StoreItem>(tile, "item").Id == entryId);
    }

    [Fact]
    public void HomeCardsAndStoreShowTheCurrenciesInTheTopBarWhichFollowsAPurchase()
    {
        int logged = m_game.Exceptions.Count;
        int soft = Game.SessionState.SoftCurrency, hard = Game.SessionState.PremiumCurrency;
        SetCurrencies(1000, 20);
        foreach (string button in new[] { "m_buttonCards", "m_buttonStore" })
        {
            // Soft currency is formatted with N0 in the current culture, while premium shows plain
            // digits at this size. The same values must appear on home, cards and the store.
            Assert.Equal(new[] { 1000.ToString("N0"), "20" }, TopBar());
            m_game.Click(BootedGame.Field<ZalnoviaButton>(m_game.Open<UIBottomBar>(), button));
        }
        Assert.Equal(ScreenNames.StoreScreen, m_game.Scene.ScreenManager.CurrentScreen.ScreenName);
        Assert.Equal(new[] { 1000.ToString("N0"), "20" }, TopBar());

        // The coins pack costs premium currency, so the wait ends once the session shows 10
        // premium.
        m_game.Tap(StoreTile(k_coinsPackEntry), "ClickPurchase");
        m_game.RunFramesUntil(() => Game.SessionState.PremiumCurrency == 10);
        // The top bar must match the server's own user record as well as the expected numbers.
        var user = (IDictionary<string, object>)m_game.Request("api/game/sync")["user"];
        Assert.Equal(new[] { ((long)user["softCurrency"]).ToString("N0"), ((long)user["hardCurrency"]).ToString("N0") }, TopBar());
        // 1000 coins plus the pack's 1000 makes 2000, and 20 premium minus its price makes 10.
        Assert.Equal(new[] { 2000.ToString("N0"), "10" }, TopBar());
        SetCurrencies(soft, hard);
        Assert.Empty(m_game.Exceptions.Skip(logged));
    }

    [Fact]
    public void TheTopBarsSettingsButtonOpensTheSettingsWhoseSlidersSetTheVolumesAndWhoseToggleTheUnits()
    {
        int logged = m_game.Exceptions.Count;
        // The settings button is the one top bar button whose target popup is the settings popup.
        ZalnoviaButton button = m_game.Open<UITopBar>().GetComponentsInChildren<ZalnoviaButton>()
            .Single(b => BootedGame.Field<PopupNamesClass>(b, "m_targetPopup").Value == PopupNames.SettingsPopup);
        m_game.Click(button);
        UISettingsPopup popup = m_game.Open<UISettingsPopup>();
        var sliders = new[] { "m_musicSlider", "m_sfxSlider" }.Select(slider => BootedGame.Field<ZalnoviaSlider>(popup, slider)).ToArray();
        var units = BootedGame.Field<ZalnoviaToggle>(popup, "m_temperature");
        var before = new[] { ZalnoviaAudioManager.MusicVolume, ZalnoviaAudioManager.SFXVolume };
        bool celsius = ZalnoviaSaveManager<Save>.Current.m_useCelcius;
        // Before any change, the sliders must show the audio manager's current volumes.
        Assert.Equal(before, sliders.Select(slider => slider.value));

        // Assigning value and isOn sends their change events as a drag or tap would. The next
        // asserts require these events to update the audio manager, PlayerPrefs and the save.
        sliders[0].value = -20f;
        sliders[1].value = -35f;
        units.isOn = !celsius;
        Assert.Equal(new[] { -20f, -35f }, new[] { ZalnoviaAudioManager.MusicVolume, ZalnoviaAudioManager.SFXVolume });
        Assert.Equal(new[] { -20f, -35f }, new[] { PlayerPrefs.GetFloat("MusicVolume"), PlayerPrefs.GetFloat("SFXVolume") });
        Assert.Equal(!celsius, ZalnoviaSaveManager<Save>.Current.m_useCelcius);

        // Closing and reopening must keep the new volumes and units on the same controls.
        m_game.Tap(popup, "Close");
        m_game.Click(button);
        Assert.Equal(new[] { -20f, -35f }, sliders.Select(slider => slider.value));
        Assert.Equal(!celsius, units.isOn);
        // Restored the same way, so the shared game keeps its former volumes and units.
        sliders[0].value = before[0];
        sliders[1].value = before[1];
        units.isOn = celsius;
        m_game.Tap(popup, "Close");
        Assert.Empty(m_game.Exceptions.Skip(logged));
    }

    [Fact]
    public void TheCardAndNotEnoughCurrencyPopupsAndWatchToEarnShowTheTextsTheirPrefabsFormat()
    {
        int soft = Game.SessionState.SoftCurrency, hard = Game.SessionState.PremiumCurrency;
        // With no currency, the gold crate's purchase must end in the not-enough-currency popup.
        SetCurrencies(0, 0);
        m_game.Click(BootedGame.Field<ZalnoviaButton>(m_game.Open<UIBottomBar>(), "m_buttonStore"));
        // Tapping purchase on a card entry opens the card stats popup rather than buying.
        m_game.Tap(StoreTile(k_rapidEngineEntry), "ClickPurchase");
        UICardStatsPopup card = m_game.Open<UICardStatsPopup>();
        Card shown = BootedGame.Field<UICardStatsPopup.Data>(card, "m_data").Card;
        // The card name label is the card's type name and its name joined by one space.
        Assert.Equal(shown.GetTypeName() + " " + shown.Name, BootedGame.Field<ZalnoviaTextPro>(card, "m_cardName").text);
        m_game.Tap(card, "Close");
        m_game.Tap(StoreTile(k_goldCrateEntry), "ClickPurchase");
        m_game.Tap(m_game.Open<UICrateInfoPopup>(), "ClickPurchaseButton");
        Assert.Equal(nameof(LocalisationKeys.LOW_ON_CURRENCY_TITLE_PREMIUM), BootedGame.Field<ZalnoviaTextPro>(m_game.Open<UINotEnoughCurrencyPopup>(), "m_title").text);
        SetCurrencies(soft, hard);
        m_game.Home();

        // The next advert's reward (the first two are coins) once it is watched.
        RewardedAdsManager ads = RewardedAdsManager.Get;
        int watched = ads.CurrentAdIndex;
        WTEPromotionAd ad = ads.CurrentAd;
        m_game.Tap(m_game.Open<UIHomeScreen>(), "OpenWTEPopup");
        UIWTEPopup wte = m_game.Open<UIWTEPopup>();
        // An advert is marked available before watching, so WatchNextVideo can complete.
        Ads.AdNetwork.StandInSetAdAvailable(true);
        m_game.Tap(wte, "WatchNextVideo");
        // Watching moves the advert index on. The reward label must show the amount of the advert
        // captured before the tap.
        m_game.RunFramesUntil(() => ads.CurrentAdIndex > watched);
        Assert.Equal(ad.Amount.ToString("N0"), BootedGame.Field<ZalnoviaText>(wte, "m_earnReward").text);
        m_game.Home();
    }
}
