/*
 * Drives the cards and store screens by calling the handlers their buttons call, then checks the
 * result both in the game's CardManager and SessionState and in the server's sync data.
 * SetCurrencies puts balances on the server and pulls them into the game with a store content
 * request, remembering the first values so Home can restore them. Shown waits frames until a
 * screen is open, shown and no longer transitioning. BottomBar, StoreTile and OpenCardsScreen
 * navigate on top of it. Every test starts from home and ends with Home, so the shared game is
 * left as it was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UI.Screens;
using UnityEngine;
using Xunit;

/// <summary>
/// The cards and store screens by tapping, in the booted game: the handlers their buttons call,
/// checked on the game's state and on the REST server stand-in's.
/// </summary>
[Collection("Booted game")]
public class CardsAndStoreTests
{
    /// <summary>
    /// Ids of the cards and store entries used below; StoreTile's Single throws if an entry id is
    /// not among the store's tiles.
    /// </summary>
    private const string k_harcourt = "d0000000-0000-4000-8000-000000000003";
    private const string k_stockEngine = "c0000000-0000-4000-8000-000000000031";
    private const string k_rapidEngine = "c0000000-0000-4000-8000-000000000032";
    private const string k_overtake = "b0000000-0000-4000-8000-000000000001";
    private const string k_harcourtEntry = "5e000000-0000-4000-8000-000000000004";
    private const string k_rapidEngineEntry = "5e000000-0000-4000-8000-000000000005";
    private const string k_coinsPackEntry = "5e000000-0000-4000-8000-000000000001";
    private const string k_cashPackEntry = "5e000000-0000-4000-8000-000000000002";
    private const string k_goldCrateEntry = "5e000000-0000-4000-8000-000000000006";

    private readonly BootedGame m_game;
    /// <summary>
    /// The balances from before the first SetCurrencies call of this test; null until then, and
    /// Home uses it to put them back.
    /// </summary>
    private int[] m_currencies;

    public CardsAndStoreTests(BootedGame game)
    {
        m_game = game;
        // Each test starts from the home screen, whatever the previous test left open.
        m_game.Home();
    }

    /// <summary>
    /// Reads the text of a private text field of the target, found by name through
    /// BootedGame.Field.
    /// </summary>
    private static string Text(object target, string name)
    {
        return BootedGame.Field<ZalnoviaText>(target, name).text;
    }

    /// <summary>
    /// The player's currencies on the server, and in the game once it hears of them; the test
    /// puts them back as they were when it goes home.
    /// </summary>
    private void SetCurrencies(int soft, int hard)
    {
        // Only the first call records the balances, so later calls in the same test don't
        // overwrite what Home restores; xunit builds a new instance per test, so this starts null
        // each time.
        m_currencies = m_currencies ?? new[] { Game.SessionState.SoftCurrency, Game.SessionState.PremiumCurrency };
        m_game.Server.SetCurrencies(soft, hard);
        // The store content request is what brings the new balances into the game; the assert
        // checks that the soft currency arrived.
        m_game.Request("api/game/storecontent");
        Assert.Equal(soft, Game.SessionState.SoftCurrency);
    }

    private IDictionary<string, object> ServerUser()
    {
        return (IDictionary<string, object>)m_game.Request("api/game/sync")["user"];
    }

    /// <summary>
    /// The server's record of a card: its level and amount, or null when it is not owned.
    /// </summary>
    private IDictionary<string, object> ServerCard(string id)
    {
        // The deck maps groups to lists of card records; every list is flattened and searched by
        // id, so FirstOrDefault gives null when no record has it.
        var deck = (IDictionary<string, object>)m_game.Request("api/game/sync")["deck"];
        return deck.Values.Cast<List<object>>().SelectMany(cards => cards).Cast<IDictionary<string, object>>()
            .FirstOrDefault(card => (string)card["cardId"] == id);
    }

    private static string CardId(UILootCard card)
    {
        // A loot card shows either a driver or a component; the driver field is tried first, and
        // the result is null when it shows neither.
        Card shown = (Card)BootedGame.Field<DriverCard>(card, "m_driver") ?? BootedGame.Field<ComponentCard>(card, "m_component");
        return shown != null ? shown.GUID : null;
    }

    /// <summary>
    /// The open screen, popup or overlay of the given class once it has come in, or null.
    /// </summary>
    private T Shown<T>() where T : ZalnoviaScreenBase
    {
        // FindObjectsOfType runs again on every call, so a screen that opens after this point is
        // still found.
        Func<T> open = () => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(screen => screen.IsOpen);
        // Waits until the open instance is shown and has no transition pending, so the screen
        // returned is fully in.
        m_game.RunFramesUntil(() => open() != null && BootedGame.Field<bool>(open(), "m_isShown") && !BootedGame.Field<bool>(open(), "m_hasTransitionPending"));
        return open();
    }

    /// <summary>
    /// A tap on a button of the bottom bar, unless its screen is already the current one.
    /// </summary>
    private void BottomBar(string button, ScreenNames screen)
    {
        // A tap is skipped when the screen is already current; either way, the assert then
        // confirms that the screen is current.
        if (m_game.Scene.ScreenManager.CurrentScreen.ScreenName != screen)
        {
            m_game.Click(BootedGame.Field<ZalnoviaButton>(m_game.Open<UIBottomBar>(), button));
        }
        Assert.Equal(screen, m_game.Scene.ScreenManager.CurrentScreen.ScreenName);
    }

    private UICardScreen OpenCardsScreen()
    {
        BottomBar("m_buttonCards", ScreenNames.CardsScreen);
        return Shown<UICardScreen>();
    }

    private UIStoreItem StoreTile(string entryId)
    {
        BottomBar("m_buttonStore", ScreenNames.StoreScreen);
        // Single throws if no tile, or more than one, carries the entry id.
        return Shown<UIStoreScreen>().GetComponentsInChildren<UIStoreItem>()
            .Single(tile => BootedGame.Field<StoreItem>(tile, "item").Id == entryId);
    }

    /// <summary>
    /// Buys a card in the store: its tile opens the card's popup, whose buy button buys it.
    /// </summary>
    private void BuyCardInStore(string entryId, string cardId)
    {
        // The count before the purchase; waiting for it to rise lets the server's answer be
        // applied before the popups are closed.
        int owned = Game.CardManager.GetCardRecordAmount(cardId);
        m_game.Tap(StoreTile(entryId), "ClickPurchase");
        m_game.Tap(Shown<UICardStatsPopup>(), "PurchaseCard");
        m_game.RunFramesUntil(() => Game.CardManager.GetCardRecordAmount(cardId) > owned);
        Assert.True(Game.CardManager.GetCardRecordAmount(cardId) > owned);
        // Closing every popup and running a few frames clears the card popup away before the next
        // step.
        m_game.Scene.ScreenManager.CloseAllPopups();
        m_game.RunFrames(5);
    }

    private UILootCard ListedCard<T>(string id) where T : ZalnoviaScreenBase
    {
        // A card of a list, not of the assigned drivers or parts.
        return Shown<T>().GetComponentsInChildren<UILootCard>().First(card => CardId(card) == id
            && (card.transform.parent.GetComponent<UIDriverList>() != null || card.transform.parent.GetComponent<UICardList>() != null));
    }

    private bool LoadingPopupOpen()
    {
        return m_game.Scene.ScreenManager.IsPopupOpen(PopupNames.LoadingPopup);
    }

    /// <summary>
    /// Balances are restored only if this test changed them, and SetCurrencies asserts again that
    /// the game took them.
    /// </summary>
    private void Home()
    {
        m_game.Home();
        if (m_currencies != null)
        {
            SetCurrencies(m_currencies[0], m_currencies[1]);
        }
    }

    [Fact]
    public void TheCardTabsListTheDriversPartsAndBoostsAndABoughtCardJoinsItsList()
    {
        // Sets a known coin balance before the store purchase later in this test.
        SetCurrencies(1000, 0);
        CardManager cards = Game.CardManager;
        UICardScreen screen = OpenCardsScreen();

        var drivers = Shown<UICardsScreenDriversOverlay>();
        // Test drivers are left out of the expected ids; both sides are sorted, so only membership
        // is compared.
        DriverCard[] uniqueDrivers = cards.GetUniqueDrivers().Where(driver => !driver.IsTestDriver).ToArray();
        Assert.Equal(uniqueDrivers.Select(driver => driver.GUID).OrderBy(id => id),
            drivers.GetComponentsInChildren<UIDriverList>().Single().GetComponentsInChildren<UILootCard>().Select(CardId).OrderBy(id => id));

        m_game.Tap(screen, "ShowVehicles");
        // Switching tabs closes the drivers overlay instead of stacking the parts on top of it.
        Assert.False(drivers.IsOpen);
        var lists = Shown<UICardsScreenComponentsOverlay>().GetComponentsInChildren<UICardList>();
        // There is one list per component type, each compared with the unique components of its
        // own m_componentType.
        Assert.Equal(6, lists.Length);
        foreach (UICardList list in lists)
        {
            Assert.Equal(cards.GetUniqueComponents(list.m_componentType).Select(part => part.GUID).OrderBy(id => id),
                list.GetComponentsInChildren<UILootCard>().Select(CardId).OrderBy(id => id));
        }

        m_game.Tap(screen, "ShowBoosts");
        var boosts = Shown<UICardsScreenBoostsOverlay>().GetComponentsInChildren<UIBoost>();
        // Unlike drivers and parts, boosts are compared in order, so the overlay must keep the
        // order of OrderedBoosts.
        Assert.Equal(cards.OrderedBoosts.Select(boost => boost.GUID), boosts.Select(boost => BootedGame.Field<BoostCard>(boost, "m_boost").GUID));

        // A driver bought in the store shows in the drivers' list with its new count.
        BuyCardInStore(k_harcourtEntry, k_harcourt);
        m_game.Tap(OpenCardsScreen(), "ShowDrivers");
        drivers = Shown<UICardsScreenDriversOverlay>();
        UILootCard harcourt = drivers.GetComponentsInChildren<UILootCard>().First(card => CardId(card) == k_harcourt);
        // The progress label starts with the owned count in bold and then a slash; with 6 owned,
        // for example, it starts "<b>6</b>/".
        Assert.StartsWith("<b>" + cards.GetCardRecordAmount(k_harcourt) + "</b>/", Text(harcourt, "m_progressLabel"));
        Assert.Equal((long)cards.GetCardRecordAmount(k_harcourt), (long)ServerCard(k_harcourt)["amount"]);
        // The amount counts owned unique drivers over all unique drivers, with test drivers
        // included on both sides; with 4 of 12 owned it reads "<b>4</b> / 12".
        Assert.Equal(string.Format("<b>{0}</b> / {1}", cards.GetUniqueDrivers().Count(driver => cards.DoesOwnCard(driver.GUID)), cards.GetUniqueDrivers().Length),
            Text(drivers, "m_amount"));
        Home();
    }

    [Fact]
    public void ACardsTapOpensItsStatsAndAssigningADriverAndAPartChangesTheLoadoutAndTheSave()
    {
        SetCurrencies(1000, 0);
        // The engine must be owned to be listed; it is bought only when it is missing, so repeated
        // runs don't buy it again.
        if (!Game.CardManager.DoesOwnCard(k_rapidEngine))
        {
            BuyCardInStore(k_rapidEngineEntry, k_rapidEngine);
        }
        TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();
        Save save = ZalnoviaSaveManager<Save>.Current;
        // The starting drivers, used to check the swap and to restore the loadout at the end.
        string first = loadout.Driver1.GUID, second = loadout.Driver2.GUID;
        UICardScreen screen = OpenCardsScreen();
        m_game.Tap(screen, "ShowDrivers");
        // Each assignment taps a listed card, checks that the stats popup shows that card, assigns
        // it to slot 0 or 1 and expects the popup to close.
        Action<UILootCard, int> assign = (card, slot) =>
        {
            m_game.Tap(card, "TapInventoryItem");
            UICardStatsPopup popup = Shown<UICardStatsPopup>();
            Assert.Equal(CardId(card), BootedGame.Field<UICardStatsPopup.Data>(popup, "m_data").Card.GUID);
            m_game.Tap(popup, "AssignToSlot", slot);
            Assert.False(popup.IsOpen);
        };

        // The first driver into the second car: the two swap.
        assign(ListedCard<UICardsScreenDriversOverlay>(first), 1);
        // Slot 1 held the second driver, so giving it the first moves the second into slot 0, in
        // the loadout and the save alike.
        Assert.Equal(new[] { second, first }, new[] { loadout.Driver1.GUID, loadout.Driver2.GUID });
        Assert.Equal(new[] { second, first }, new[] { save.m_driver1Guid, save.m_driver2Guid });

        m_game.Tap(screen, "ShowVehicles");
        assign(ListedCard<UICardsScreenComponentsOverlay>(k_rapidEngine), 0);
        Assert.Equal(k_rapidEngine, loadout.GetEquippedItem(ComponentCard.CarpartType.Engine).GUID);
        Assert.Equal(k_rapidEngine, save.m_engine1Guid);
        // The overlay's equipped engine card follows the new part too.
        Assert.Equal(k_rapidEngine, CardId(BootedGame.Field<UILootCard>(Shown<UICardsScreenComponentsOverlay>(), "m_equippedEngine")));

        // Back as it was.
        assign(ListedCard<UICardsScreenComponentsOverlay>(k_stockEngine), 0);
        m_game.Tap(screen, "ShowDrivers");
        assign(ListedCard<UICardsScreenDriversOverlay>(first), 0);
        Assert.Equal(new[] { first, second, k_stockEngine }, new[] { save.m_driver1Guid, save.m_driver2Guid, save.m_engine1Guid });
        Home();
    }

    [Fact]
    public void AnUpgradeWithTheCardsAndCoinsRaisesTheLevelOnBothSidesAndShowsTheLevelUp()
    {
        SetCurrencies(1000, 0);
        CardManager cards = Game.CardManager;
        // One more pack is bought only when the owned amount is below what an upgrade needs; if
        // GetPlayerCard gives null, the comparison with null is false and nothing is bought.
        if (cards.GetCardRecordAmount(k_harcourt) < cards.GetPlayerCard<DriverCard>(k_harcourt)?.CardsToUpgrade)
        {
            BuyCardInStore(k_harcourtEntry, k_harcourt);
            // The purchase spent coins, so the balance is reset to 1000 before the upgrade's cost
            // is checked.
            SetCurrencies(1000, 0);
        }
        // The test relies on this object keeping the level and costs from before the upgrade; they
        // give the expected changes.
        DriverCard harcourt = cards.GetPlayerCard<DriverCard>(k_harcourt);
        int amount = cards.GetCardRecordAmount(k_harcourt);

        m_game.Tap(OpenCardsScreen(), "ShowDrivers");
        m_game.Tap(ListedCard<UICardsScreenDriversOverlay>(k_harcourt), "TapInventoryItem");
        UICardStatsPopup popup = Shown<UICardStatsPopup>();
        m_game.Tap(popup, "UpgradeSelected");
        // The record's level rising marks the server's answer as applied.
        m_game.RunFramesUntil(() => cards.GetCardRecordLevel(k_harcourt) > harcourt.Level);

        // The level-up popup names the card.
        Assert.Equal("Jules Harcourt", Text(Shown<UILevelUpPopup>(), "m_name"));
        // The stats popup's card is refreshed separately from the record, so it has its own wait.
        m_game.RunFramesUntil(() => BootedGame.Field<UICardStatsPopup.Data>(popup, "m_data").Card.Level > harcourt.Level);
        Assert.Equal(harcourt.Level + 1, cards.GetCardRecordLevel(k_harcourt));
        // With 12 owned and 10 needed, for example, 2 remain; with a cost of 300 coins, 1000 - 300
        // = 700 remain.
        Assert.Equal(amount - harcourt.CardsToUpgrade, cards.GetCardRecordAmount(k_harcourt));
        Assert.Equal(1000 - harcourt.CoinsToUpgrade, Game.SessionState.SoftCurrency);
        // The server counts levels from 0.
        IDictionary<string, object> record = ServerCard(k_harcourt);
        // An upgrade from game level 2 to 3 leaves level 2 on the server, so the server's level
        // equals the old game level.
        Assert.Equal(new long[] { harcourt.Level, amount - harcourt.CardsToUpgrade }, new[] { (long)record["level"], (long)record["amount"] });
        Assert.Equal(1000L - harcourt.CoinsToUpgrade, (long)ServerUser()["softCurrency"]);
        Home();
    }

    [Fact]
    public void AnUpgradeWithoutTheCoinsOpensNotEnoughCurrencyWhoseStoreButtonGoesToTheStore()
    {
        // No coins, so the coin check for the upgrade fails.
        SetCurrencies(0, 0);
        string driver = Game.SeriesList.GetPlayerLoadout().Driver1.GUID;
        // The server's record before the attempt, to show afterwards that it did not change.
        IDictionary<string, object> before = ServerCard(driver);

        m_game.Tap(OpenCardsScreen(), "ShowDrivers");
        m_game.Tap(ListedCard<UICardsScreenDriversOverlay>(driver), "TapInventoryItem");
        m_game.Tap(Shown<UICardStatsPopup>(), "UpgradeSelected");
        UINotEnoughCurrencyPopup notEnough = Shown<UINotEnoughCurrencyPopup>();
        // The popup asks for soft currency, not premium.
        Assert.False(BootedGame.Field<UINotEnoughCurrencyPopup.Data>(notEnough, "m_data").IsPremiumCurrency);
        Assert.Equal(before["level"], ServerCard(driver)["level"]);
        // The game's level is still the server's plus one, the same offset from the server
        // counting from 0.
        Assert.Equal(Game.CardManager.GetCardRecordLevel(driver), (long)before["level"] + 1);

        // Going to the store closes both the not-enough popup and the card stats popup beneath it.
        m_game.Tap(notEnough, "GoToStore");
        Assert.NotNull(Shown<UIStoreScreen>());
        Assert.False(notEnough.IsOpen);
        Assert.False(m_game.Scene.ScreenManager.IsPopupOpen(PopupNames.CardStatsPopup));
        Home();
    }

    [Fact]
    public void AnUpgradeWithoutTheCardsIsRefusedByTheServerAndChangesNothing()
    {
        SetCurrencies(1000, 0);
        CardManager cards = Game.CardManager;
        // Picks the first owned driver with fewer cards than an upgrade needs; First throws if no
        // such driver exists. With 1000 coins, it is the server that refuses.
        DriverCard driver = cards.GetUniqueDrivers().Select(card => cards.GetPlayerCard<DriverCard>(card.GUID))
            .First(card => cards.DoesOwnCard(card.GUID) && cards.GetCardRecordAmount(card.GUID) < card.CardsToUpgrade);
        IDictionary<string, object> before = ServerCard(driver.GUID);

        m_game.Tap(OpenCardsScreen(), "ShowDrivers");
        m_game.Tap(ListedCard<UICardsScreenDriversOverlay>(driver.GUID), "TapInventoryItem");
        m_game.Tap(Shown<UICardStatsPopup>(), "UpgradeSelected");
        // The loading popup closing marks the server's answer as arrived.
        m_game.RunFramesUntil(() => !LoadingPopupOpen());

        Assert.False(LoadingPopupOpen());
        // The whole record is compared, so neither its level nor its amount may change.
        Assert.Equal(before, ServerCard(driver.GUID));
        Assert.Equal(1000L, (long)ServerUser()["softCurrency"]);
        Assert.Equal(driver.Level, cards.GetCardRecordLevel(driver.GUID));
        Assert.Equal(1000, Game.SessionState.SoftCurrency);
        Home();
    }

    [Fact]
    public void EveryStoreSectionIsBuiltFromTheServersStoreContent()
    {
        // Each store content entry has a numeric type and an id; the tiles of each section are
        // matched against entries by type.
        var entries = ((List<object>)m_game.Request("api/game/storecontent")["entries"]).Cast<IDictionary<string, object>>().ToList();
        BottomBar("m_buttonStore", ScreenNames.StoreScreen);
        UIStoreScreen store = Shown<UIStoreScreen>();
        Func<string, IEnumerable<string>> shown = parent => BootedGame.Field<Transform>(store, parent).GetComponentsInChildren<UIStoreItem>()
            .Select(tile => BootedGame.Field<StoreItem>(tile, "item").Id).OrderBy(id => id);
        // Type 2 entries are grouped by itemId, so two entries for one item count as one expected
        // tile, taking the first entry's id; other entries group by their own id, which keeps all
        // of them.
        Func<long[], IEnumerable<string>> served = types => entries.Where(entry => types.Contains((long)entry["type"]))
            .GroupBy(entry => entry["type"] as long? == 2 ? entry["itemId"] : entry["id"]).Select(group => (string)group.First()["id"]).OrderBy(id => id);

        // Types 3 and 4 both fill the card section.
        Assert.Equal(served(new long[] { 3, 4 }), shown("m_cardItemsParent"));
        Assert.Equal(served(new long[] { 5 }), shown("m_crateItemsParent"));
        Assert.Equal(served(new long[] { 2 }), shown("m_boostItemsParent"));
        Assert.Equal(served(new long[] { 0 }), shown("m_goldItemsParent"));
        Assert.Equal(served(new long[] { 1 }), shown("m_cashItemsParent"));
        // Offers come from the StoreManager rather than from the entries, so only their number is
        // checked.
        Assert.Equal(ZalnoviaSingleton<StoreManager>.Get.GetCurrentOffers().Count,
            BootedGame.Field<Transform>(store, "m_offerItemsParent").GetComponentsInChildren<UIStoreOfferItem>().Length);
        Home();
    }

    [Fact]
    public void ACardBoughtWithCoinsAndCoinsBoughtWithCashChangeBothSides()
    {
        // 20 premium, of which the coin pack will spend 10.
        SetCurrencies(1000, 20);
        int engines = Game.CardManager.GetCardRecordAmount(k_rapidEngine);

        BuyCardInStore(k_rapidEngineEntry, k_rapidEngine);
        // The engine entry gives 5 cards, and the 700 left from 1000 shows that it costs 300
        // coins.
        Assert.Equal(engines + 5, Game.CardManager.GetCardRecordAmount(k_rapidEngine));
        Assert.Equal(engines + 5L, (long)ServerCard(k_rapidEngine)["amount"]);
        Assert.Equal(700, Game.SessionState.SoftCurrency);

        m_game.Tap(StoreTile(k_coinsPackEntry), "ClickPurchase");
        // The coin pack spends 10 premium for 1000 coins: 700 + 1000 = 1700 and 20 - 10 = 10, in
        // the game and on the server.
        m_game.RunFramesUntil(() => Game.SessionState.PremiumCurrency == 10);
        Assert.Equal(new[] { 1700, 10 }, new[] { Game.SessionState.SoftCurrency, Game.SessionState.PremiumCurrency });
        IDictionary<string, object> user = ServerUser();
        Assert.Equal(new[] { 1700L, 10L }, new[] { (long)user["softCurrency"], (long)user["hardCurrency"] });
        Home();
    }

    [Fact]
    public void AStoreItemThePlayerCannotAffordOpensNotEnoughCurrency()
    {
        // 10 premium falls short of the gold crate, which costs 40 in the crate test, so the popup
        // asks for premium currency.
        SetCurrencies(0, 10);

        m_game.Tap(StoreTile(k_goldCrateEntry), "ClickPurchase");
        m_game.Tap(Shown<UICrateInfoPopup>(), "ClickPurchaseButton");

        Assert.True(BootedGame.Field<UINotEnoughCurrencyPopup.Data>(Shown<UINotEnoughCurrencyPopup>(), "m_data").IsPremiumCurrency);
        // Nothing is spent, either in the game or on the server.
        Assert.Equal(10, Game.SessionState.PremiumCurrency);
        Assert.Equal(10L, (long)ServerUser()["hardCurrency"]);
        Home();
    }

    [Fact]
    public void ACashPackShowsItsPriceAndAPurchaseAnswersUnpaidGrantingNothing()
    {
        SetCurrencies(0, 10);
        UIStoreItem cashPack = StoreTile(k_cashPackEntry);
        // The tile shows an active buy button and the pack's price.
        Assert.True(BootedGame.Field<GameObject>(cashPack, "m_buyButton").activeSelf);
        Assert.Equal("0.99", BootedGame.Field<ZalnoviaTextPro>(cashPack, "m_price").text);

        m_game.Tap(cashPack, "ClickPurchase");
        // The purchase ends when the loading popup closes, leaving premium at 10 on both sides.
        m_game.RunFramesUntil(() => !LoadingPopupOpen());

        Assert.False(LoadingPopupOpen());
        Assert.Equal(10, Game.SessionState.PremiumCurrency);
        Assert.Equal(10L, (long)ServerUser()["hardCurrency"]);
        Home();
    }

    [Fact]
    public void ABoughtCrateIsRevealed()
    {
        // Exactly the crate's price, so afterwards the balance is only the premium the rewards
        // gave.
        SetCurrencies(0, 40);

        m_game.Tap(StoreTile(k_goldCrateEntry), "ClickPurchase");
        m_game.Tap(Shown<UICrateInfoPopup>(), "ClickPurchaseButton");
        UIOpenCratePopup reveal = Shown<UIOpenCratePopup>();

        RewardData[] rewards = BootedGame.Field<UIOpenCratePopup.Data>(reveal, "m_data").Rewards;
        Assert.NotEmpty(rewards);
        // 40 spent, and what the crate gave.
        int cash = rewards.Where(reward => reward.RewardType == RewardData.Type.HardCurrency).Sum(reward => reward.Amount);
        Assert.Equal(cash, Game.SessionState.PremiumCurrency);
        Assert.Equal((long)cash, (long)ServerUser()["hardCurrency"]);
        // One tap per reward steps through them; after the last one the popup closes.
        for (int i = 0; i < rewards.Length; i++)
        {
            m_game.Tap(reveal, "ShowNextReward");
        }
        Assert.False(reveal.IsOpen);
        Home();
    }

    [Fact]
    public void TheBoostsTabsBuyButtonOpensTheBoostsTiersAndATierAddsTheBoosts()
    {
        SetCurrencies(1000, 0);
        int owned = Game.CardManager.GetCardRecordAmount(k_overtake);

        m_game.Tap(OpenCardsScreen(), "ShowBoosts");
        UIBoost overtake = Shown<UICardsScreenBoostsOverlay>().GetComponentsInChildren<UIBoost>().Single(boost => BootedGame.Field<BoostCard>(boost, "m_boost").GUID == k_overtake);
        m_game.Tap(overtake, "OpenBuyMore");
        UIBuyBoostPopup popup = Shown<UIBuyBoostPopup>();
        UIBuyBoostItem[] tiers = BootedGame.Field<Transform>(popup, "m_storeItemsParent").GetComponentsInChildren<UIBuyBoostItem>();
        // Three tiers of 1, 3 and 10 boosts, in that order.
        Assert.Equal(new[] { 1, 3, 10 }, tiers.Select(tier => BootedGame.Field<StoreItem>(tier, "m_storeItem").Amount));

        // The middle tier gives 3 boosts for 200 coins, so 1000 - 200 = 800.
        m_game.Tap(tiers[1], "OnClickPurchase");
        m_game.RunFramesUntil(() => Game.CardManager.GetCardRecordAmount(k_overtake) == owned + 3);
        Assert.Equal(owned + 3, Game.CardManager.GetCardRecordAmount(k_overtake));
        Assert.Equal(owned + 3L, (long)ServerCard(k_overtake)["amount"]);
        Assert.Equal(800, Game.SessionState.SoftCurrency);
        Assert.Equal(800L, (long)ServerUser()["softCurrency"]);
        Home();
    }
}
