using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The home screen by tapping, in the booted game: the crate slots and their popup, the free and
/// race crates, the crate reveal, watch-to-earn, the offer panel and the home popups.
/// </summary>
[Collection("Booted game")]
public class HomeScreenTests
{
    private readonly BootedGame m_game;
    private readonly int m_logged;

    public HomeScreenTests(BootedGame game)
    {
        m_game = game;
        m_game.Home();
        m_logged = game.Exceptions.Count;
    }

    /// <summary>
    /// Nothing the game ran during the test threw.
    /// </summary>
    private void AssertNothingThrew()
    {
        Assert.True(m_game.Exceptions.Count == m_logged, string.Join("\n", m_game.Exceptions.Skip(m_logged)));
    }

    private UIHomeScreen Home
    {
        get { return m_game.Open<UIHomeScreen>(); }
    }

    /// <summary>
    /// The popup of this class if it is open (a closed one keeps its object, its canvas off).
    /// </summary>
    private T Popup<T>() where T : ZalnoviaScreenBase
    {
        T popup = m_game.Open<T>();
        return popup != null && popup.IsOpen ? popup : null;
    }

    /// <summary>
    /// Moves the server's clock on, and the game's with it; what the game fetches again once its
    /// period is over (the store's content, the watch-to-earn ads) has come in before the test
    /// goes on.
    /// </summary>
    private void AdvanceClock(TimeSpan time)
    {
        m_game.Server.AdvanceClock(time);
        m_game.Request("api/user/timesync");
        m_game.RunFramesUntil(() => StoreManager.Get.CardsRefreshTime > Game.ServerTime && !RewardedAdsManager.Get.Promotion.ShouldRefresh);
    }

    /// <summary>
    /// Leaves one free crate waiting: moves the clock on to the next if none waits; opens the
    /// first if two wait.
    /// </summary>
    private void OneFreeCrateWaits()
    {
        if (!CrateManager.Get.IsFreeCrateAvailable)
        {
            AdvanceClock(CrateManager.Get.NextFreeCrateDate - Game.ServerTime + TimeSpan.FromSeconds(1));
        }
        if (CrateManager.Get.AreTwoFreeCratesAvailable)
        {
            Reveal(Home, "OpenFreeCrate");
        }
    }

    /// <summary>
    /// The message popup open with this text, closed by its button.
    /// </summary>
    private void AssertMessage(LocalisationKeys text)
    {
        UIYesNoPopup message = Popup<UIYesNoPopup>();
        Assert.NotNull(message);
        Assert.Equal(text.ToString(), message.GetComponentsInChildren<ZalnoviaTextPro>(true).Single(label => label.name == "m_textLabel").text);
        m_game.Tap(message, "PressYes");
        Assert.Null(Popup<UIYesNoPopup>());
    }

    /// <summary>
    /// A race won or lost with this score, as the race server reports it, then rounded up as the race
    /// winnings screen does; answers the crate it put in a slot, if any.
    /// </summary>
    private CrateRecord RaceResult(bool won, int score)
    {
        var payload = new Dictionary<string, object> { { "seriesIndex", 0 } };
        var key = (string)m_game.Request("api/game/matchmake", payload, out _)["key"];
        Assert.True(m_game.Server.ReportRaceResult(key, won, score, null));
        CrateRecord[] crates = null;
        Game.MatchMaking.GetWinnings(records => crates = records);
        m_game.RunFramesUntil(() => crates != null);
        return crates.SingleOrDefault();
    }

    /// <summary>
    /// The player's state as the server holds it (a sync): currencies, cards, crates, offers.
    /// </summary>
    private IDictionary<string, object> ServerState()
    {
        return m_game.Request("api/game/sync");
    }

    /// <summary>
    /// The name of the offer the server runs for the player now (the first by priority that is
    /// live and not claimed to its limit), or null.
    /// </summary>
    private string ServerOffer()
    {
        var offers = from IDictionary<string, object> receipt in (List<object>)ServerState()["offerReceipts"]
                     let offer = (IDictionary<string, object>)receipt["offer"]
                     where (long)receipt["numTimesClaimed"] < (long)offer["maxClaims"] && !(bool)offer["isKilled"]
                         && DateTime.Parse((string)receipt["triggeredDate"]).ToUniversalTime().AddMinutes((long)offer["duration"]) > m_game.Server.Now
                     orderby (long)offer["priority"]
                     select (string)offer["name"];
        return offers.FirstOrDefault();
    }

    private UICrateSlot Slot(CrateRecord crate)
    {
        return Home.GetComponentsInChildren<UICrateSlot>().Single(slot => slot.m_slotIndex == crate.SlotIndex);
    }

    /// <summary>
    /// The player's hard currency set on the server; the game has it with the next answer.
    /// </summary>
    private void SetHardCurrency(int cash)
    {
        m_game.Server.SetCurrencies(Game.SessionState.SoftCurrency, cash);
        ServerState();
        Assert.Equal(cash, Game.SessionState.PremiumCurrency);
    }

    private int AdsWatched()
    {
        var progress = (IDictionary<string, object>)m_game.Request("api/user/adprogress")["adRewardProgress"];
        return (int)(long)progress["numAdsWatched"];
    }

    private static Dictionary<string, object> ServerCrate(IDictionary<string, object> state, string id)
    {
        return ((List<object>)state["crateRecords"]).Cast<Dictionary<string, object>>().SingleOrDefault(crate => (string)crate["id"] == id);
    }

    private static int ServerCards(IDictionary<string, object> state, string id)
    {
        var deck = (IDictionary<string, object>)state["deck"];
        var cards = ((List<object>)deck["carparts"]).Concat((List<object>)deck["drivers"]).Cast<Dictionary<string, object>>();
        return cards.Where(card => (string)card["cardId"] == id).Sum(card => (int)(long)card["amount"]);
    }

    /// <summary>
    /// Taps a handler that opens a crate, then through the crate reveal it opens: each card reward
    /// shows as a card. Answers the rewards.
    /// </summary>
    private RewardData[] Reveal(object screen, string handler)
    {
        UIOpenCratePopup.Data shown = RevealData();
        m_game.Tap(screen, handler);
        m_game.RunFramesUntil(() => Popup<UIOpenCratePopup>() != null && RevealData() != shown);
        UIOpenCratePopup reveal = Popup<UIOpenCratePopup>();
        Assert.NotNull(reveal);
        RewardData[] rewards = RevealData().Rewards;
        Assert.NotEmpty(rewards);
        foreach (RewardData reward in rewards)
        {
            bool isCard = reward.RewardType == RewardData.Type.CarPart || reward.RewardType == RewardData.Type.Driver;
            Assert.Equal(isCard, reveal.GetComponentsInChildren<UILootCard>().Any());
            m_game.Tap(reveal, "ShowNextReward");
        }
        Assert.Null(Popup<UIOpenCratePopup>());
        return rewards;
    }

    private UIOpenCratePopup.Data RevealData()
    {
        UIOpenCratePopup reveal = m_game.Open<UIOpenCratePopup>();
        return reveal == null ? null : (UIOpenCratePopup.Data)typeof(ZalnoviaScreenBase<UIOpenCratePopup.Data>)
            .GetField("m_data", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(reveal);
    }

    /// <summary>
    /// The cards the rewards gave are in the game's card manager, as the server holds them.
    /// </summary>
    private void AssertCardsArrived(RewardData[] rewards, Dictionary<string, int> before)
    {
        IDictionary<string, object> state = ServerState();
        foreach (string id in rewards.Where(r => r.RewardType == RewardData.Type.CarPart || r.RewardType == RewardData.Type.Driver).Select(r => r.ItemGuid).Distinct())
        {
            int amount = rewards.Where(r => r.ItemGuid == id).Sum(r => r.Amount);
            Assert.Equal(before[id] + amount, Game.CardManager.GetCardRecordAmount(id));
            Assert.Equal(Game.CardManager.GetCardRecordAmount(id), ServerCards(state, id));
        }
    }

    private static Dictionary<string, int> CardAmounts()
    {
        return Game.CardManager.GetUniqueComponents().Concat<Card>(Game.CardManager.GetUniqueDrivers())
            .ToDictionary(card => card.GUID, card => Game.CardManager.GetCardRecordAmount(card.GUID));
    }

    [Fact]
    public void TheFreeCrateOpensWhenItIsDueAndTheNextTapSaysItIsNotYet()
    {
        OneFreeCrateWaits();
        Dictionary<string, int> before = CardAmounts();
        AssertCardsArrived(Reveal(Home, "OpenFreeCrate"), before);
        Assert.False(CrateManager.Get.IsFreeCrateAvailable);
        Assert.True(DateTime.Parse((string)ServerState()["freeCrateClaimTime"]).ToUniversalTime() > Game.ServerTime);

        m_game.Tap(Home, "OpenFreeCrate");
        AssertMessage(LocalisationKeys.POPUP_FREE_CRATE_NOT_READY_TEXT);
        Assert.Null(Popup<UIOpenCratePopup>());
        OneFreeCrateWaits();
        AssertNothingThrew();
    }

    [Fact]
    public void TheRaceCrateOpensAtFullProgressAndBelowItsPopupSaysSo()
    {
        // A lost race scores too; this one fills the progress.
        RaceResult(false, 100);
        Assert.True(CrateManager.Get.IsRaceCrateAvailable);
        Dictionary<string, int> before = CardAmounts();
        AssertCardsArrived(Reveal(Home, "OpenRaceCrate"), before);
        Assert.Equal(0, CrateManager.Get.RaceCrateProgress);
        Assert.Equal(0L, ServerState()["raceCrateProgress"]);

        m_game.Tap(Home, "OpenRaceCrate");
        AssertMessage(LocalisationKeys.POPUP_NO_RACE_CRATE_TEXT);
        Assert.Null(Popup<UIOpenCratePopup>());
        AssertNothingThrew();
    }

    [Fact]
    public void WatchToEarnEarnsNothingWithoutAnAdAndClaimsTheNextRewardForAWatchedAd()
    {
        RewardedAdsManager ads = RewardedAdsManager.Get;
        int watched = ads.CurrentAdIndex;
        int coins = Game.SessionState.SoftCurrency, cash = Game.SessionState.PremiumCurrency;

        // Opened from the home screen, the popup asks for the next ad at once; the network has none.
        m_game.Tap(Home, "OpenWTEPopup");
        UIWTEPopup popup = Popup<UIWTEPopup>();
        Assert.NotNull(popup);
        m_game.RunFrames(5);
        Assert.False(m_game.Scene.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
        Assert.Equal(watched, ads.CurrentAdIndex);
        Assert.Equal(watched, AdsWatched());
        Assert.Equal(coins, Game.SessionState.SoftCurrency);
        Assert.Equal(cash, Game.SessionState.PremiumCurrency);

        Ads.AdNetwork.StandInSetAdAvailable(true);
        WTEPromotionAd ad = ads.CurrentAd;
        m_game.Tap(popup, "WatchNextVideo");
        m_game.RunFramesUntil(() => ads.CurrentAdIndex > watched && !m_game.Scene.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
        Assert.Equal(watched + 1, ads.CurrentAdIndex);
        Assert.Equal(watched + 1, AdsWatched());
        Assert.False(m_game.Scene.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup));
        var user = (IDictionary<string, object>)ServerState()["user"];
        Assert.Equal(coins + (ad.IsSoftCurrency ? ad.Amount : 0), Game.SessionState.SoftCurrency);
        Assert.Equal(cash + (ad.IsPremiumCurrency ? ad.Amount : 0), Game.SessionState.PremiumCurrency);
        Assert.Equal((long)Game.SessionState.SoftCurrency, user["softCurrency"]);
        Assert.Equal((long)Game.SessionState.PremiumCurrency, user["hardCurrency"]);
        m_game.Tap(popup, "Close");
        AssertNothingThrew();
    }

    [Fact]
    public void BackFromARaceTheHomeScreenEndsItAndItsOfferPanelShowsTheServersOffer()
    {
        m_game.Tap(Home, "ClickRaceButton");
        m_game.RunFramesUntil(() => m_game.Scene.ScreenManager.CurrentScreen.ScreenName == ScreenNames.GameModeScreen);
        bool? found = null;
        Game.MatchMaking.LocalMatch = true;
        Game.MatchMaking.FindMatch(ok => found = ok);
        m_game.RunFramesUntil(() => found != null);
        Assert.NotNull(Game.Race);

        m_game.GoTo(ScreenNames.HomeScreen);
        m_game.RunFramesUntil(() => Game.Race == null);
        Assert.Null(Game.Race);
        Assert.True(FakeServer.Race.IsRaceOver());

        string offer = ServerOffer();
        ZalnoviaAnimatedUI panel = Home.GetComponentsInChildren<ZalnoviaAnimatedUI>(true).Single(ui => ui.name == "m_offerPanelAnimator");
        Assert.Equal(offer != null, panel.GetBool("SwitchOn"));
        if (offer != null)
        {
            Assert.Equal(Game.Localise(offer), Home.GetComponentsInChildren<ZalnoviaTextPro>(true).Single(text => text.name == "m_offerTitle").text);
        }
        AssertNothingThrew();
    }

    [Fact]
    public void TheNewsCarouselShowsTheCurrentOffers()
    {
        // Opened as the home screen opens it at launch.
        ZalnoviaScreenManager.OpenPopup(PopupNames.NewsCarouselPopup);
        m_game.RunFramesUntil(() => Popup<UINewsCarouselPopup>() != null);
        m_game.RunFrames(5);
        UINewsCarouselPopup carousel = Popup<UINewsCarouselPopup>();

        List<StoreOfferItem> offers = StoreManager.Get.GetCurrentOffers();
        UIStoreOfferItem[] pages = carousel.GetComponentsInChildren<UIStoreOfferItem>();
        Assert.Equal(offers.Count + Game.NewsCampaignManager.CurrentCampaigns.Count, carousel.GetComponentInChildren<F1ScrollRect>().NumItemsInScroller);
        Assert.Equal(offers.Select(offer => offer.DisplayName), pages.Select(page => page.GetComponentsInChildren<ZalnoviaTextPro>().Single(text => text.name == "m_largeTypeAboveTitleText").text));
        // The two rewards' titles both show, the second on the right.
        Assert.Equal(2, offers[0].Contents.Count);
        Assert.True(BootedGame.Field<ZalnoviaText>(pages[0], "m_rightItemTitle").transform.parent.gameObject.activeSelf);
        m_game.Tap(carousel, "Close");
        AssertNothingThrew();
    }

    [Fact]
    public void RatingTheGamePaysTheGoldItsPopupPromises()
    {
        int coins = Game.SessionState.SoftCurrency;
        ZalnoviaScreenManager.OpenPopup(PopupNames.RateTheGamePopup);
        m_game.RunFramesUntil(() => Popup<UIRateTheGamePopup>() != null);
        m_game.Tap(Popup<UIRateTheGamePopup>(), "Dismiss");
        m_game.RunFramesUntil(() => Game.SessionState.SoftCurrency != coins);

        Assert.Null(Popup<UIRateTheGamePopup>());
        Assert.Equal(coins + UIRateTheGamePopup.Gold, Game.SessionState.SoftCurrency);
        Assert.Equal((long)Game.SessionState.SoftCurrency, ((IDictionary<string, object>)ServerState()["user"])["softCurrency"]);
        AssertNothingThrew();
    }

    [Fact]
    public void RushingACrateSpendsHardCurrencyOnBothSidesAndWithoutEnoughOpensTheTopUpPopup()
    {
        CrateRecord crate = RaceResult(true, 0);
        int cost = crate.RushCost;
        int cash = Game.SessionState.PremiumCurrency;
        SetHardCurrency(cost - 1);
        m_game.Tap(Slot(crate), "OnClick");
        UICrateInfoPopup popup = Popup<UICrateInfoPopup>();
        m_game.Tap(popup, "ClickRushUnlockButton");
        UINotEnoughCurrencyPopup topUp = Popup<UINotEnoughCurrencyPopup>();
        Assert.NotNull(topUp);
        IDictionary<string, object> state = ServerState();
        Assert.Equal(cost - 1, Game.SessionState.PremiumCurrency);
        Assert.Equal((long)(cost - 1), ((IDictionary<string, object>)state["user"])["hardCurrency"]);
        Assert.NotNull(ServerCrate(state, crate.GUID));
        Assert.NotNull(CrateManager.Get.GetCrateRecord(crate.GUID));
        m_game.Tap(topUp, "Close");

        // With what the player had, and the rush's cost, it opens.
        SetHardCurrency(cash + cost);
        Dictionary<string, int> before = CardAmounts();
        RewardData[] rewards = Reveal(popup, "ClickRushUnlockButton");
        AssertCardsArrived(rewards, before);
        state = ServerState();
        Assert.Equal(cash + rewards.Where(r => r.RewardType == RewardData.Type.HardCurrency).Sum(r => r.Amount), Game.SessionState.PremiumCurrency);
        Assert.Equal((long)Game.SessionState.PremiumCurrency, ((IDictionary<string, object>)state["user"])["hardCurrency"]);
        Assert.Null(ServerCrate(state, crate.GUID));
        Assert.Null(CrateManager.Get.GetCrateRecord(crate.GUID));
        AssertNothingThrew();
    }

    [Fact]
    public void ACrateSlotShowsTheServersCrateAndItsPopupUnlocksThenOpensIt()
    {
        CrateRecord crate = RaceResult(true, 0);
        m_game.RunFrames(40);
        UICrateSlot[] slots = Home.GetComponentsInChildren<UICrateSlot>();
        Assert.Equal(new[] { 0, 1, 2, 3 }, slots.Select(slot => slot.m_slotIndex).OrderBy(i => i));
        IDictionary<string, object> state = ServerState();
        foreach (UICrateSlot each in slots)
        {
            var record = ((List<object>)state["crateRecords"]).Cast<Dictionary<string, object>>().SingleOrDefault(c => (int)(long)c["slotIndex"] == each.m_slotIndex);
            Assert.Equal(record != null ? (Crate.Type)(int)(long)record["type"] : (Crate.Type)(-1), each.CrateType);
        }

        // Unlocking starts on the server.
        UICrateSlot slot = slots.Single(s => s.m_slotIndex == crate.SlotIndex);
        m_game.Tap(slot, "OnClick");
        m_game.Tap(Popup<UICrateInfoPopup>(), "ClickStartUnlockButton");
        m_game.RunFramesUntil(() => CrateManager.Get.GetCrateRecord(crate.GUID).IsUnlocking && Popup<UICrateInfoPopup>() == null);
        Assert.Null(Popup<UICrateInfoPopup>());
        Assert.NotNull(ServerCrate(ServerState(), crate.GUID)["expiryDate"]);
        Assert.True(CrateManager.Get.GetCrateRecord(crate.GUID).IsUnlocking);

        // Once its time is up, the popup's open button opens it.
        m_game.Tap(slot, "OnClick");
        UICrateInfoPopup popup = Popup<UICrateInfoPopup>();
        AdvanceClock(TimeSpan.FromHours(3));
        Dictionary<string, int> before = CardAmounts();
        AssertCardsArrived(Reveal(popup, "ClickOpenButton"), before);
        Assert.Null(ServerCrate(ServerState(), crate.GUID));
        Assert.Null(CrateManager.Get.GetCrateRecord(crate.GUID));
        AssertNothingThrew();
    }
}
