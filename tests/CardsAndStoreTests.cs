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
    private const string k_harcourt = "d0000000-0000-4000-8000-000000000003";
    private const string k_stockEngine = "c0000000-0000-4000-8000-000000000031";
    private const string k_rapidEngine = "c0000000-0000-4000-8000-000000000032";
    private const string k_overtake = "b0000000-0000-4000-8000-000000000001";
    private const string k_coinsPackEntry = "5e000000-0000-4000-8000-000000000001";
    private const string k_cashPackEntry = "5e000000-0000-4000-8000-000000000002";
    private const string k_goldCrateEntry = "5e000000-0000-4000-8000-000000000006";

    private readonly BootedGame m_game;

    public CardsAndStoreTests(BootedGame game)
    {
        m_game = game;
        TempSharedParts();
    }

    // TEMPORARY until the lead's shared parts land on main: palette arrays and buttons.
    private static void TempSharedParts()
    {
        var pal = Game.Palette;
        if (pal.FrontWingImages.Length > 0) return;
        pal.FrontWingImages = pal.RearWingImages = pal.SuspensionImages = pal.BrakesImages = pal.EngineImages = pal.GearboxImages = new Sprite[3];
        pal.BoostTiers = new Sprite[5]; pal.SpecialOfferBackgrounds = new Palette.OfferBackground[1];
        foreach (var b in new[] { "Normal", "Confirm", "Purchase", "Back", "Inactive" })
        {
            var go = new GameObject("Button - " + b, typeof(RectTransform), typeof(ZalnoviaButton));
            go.SetActive(false);
            var t = new GameObject("Label", typeof(RectTransform), typeof(ZalnoviaTextPro)); t.transform.SetParent(go.transform, false);
            UnityEngine.Resources.Add("Buttons/Button - " + b, go);
        }
    }

    private static T Get<T>(object target, string name)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return (T)field.GetValue(target);
            }
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }

    private static string Text(object target, string name)
    {
        return Get<ZalnoviaText>(target, name).text;
    }

    /// <summary>
    /// The player's currencies on the server, and in the game once it hears of them.
    /// </summary>
    private void SetCurrencies(int soft, int hard)
    {
        m_game.Server.SetCurrencies(soft, hard);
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
        var deck = (IDictionary<string, object>)m_game.Request("api/game/sync")["deck"];
        return deck.Values.Cast<List<object>>().SelectMany(cards => cards).Cast<IDictionary<string, object>>()
            .FirstOrDefault(card => (string)card["cardId"] == id);
    }

    private static string CardId(UILootCard card)
    {
        Card shown = (Card)Get<DriverCard>(card, "m_driver") ?? Get<ComponentCard>(card, "m_component");
        return shown != null ? shown.GUID : null;
    }

    /// <summary>
    /// The open screen, popup or overlay of the given class once it has come in, or null.
    /// </summary>
    private T Shown<T>() where T : ZalnoviaScreenBase
    {
        Func<T> open = () => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(screen => screen.IsOpen);
        m_game.RunFramesUntil(() => open() != null && Get<bool>(open(), "m_isShown") && !Get<bool>(open(), "m_hasTransitionPending"));
        return open();
    }

    private UICardScreen OpenCardsScreen()
    {
        m_game.GoTo(ScreenNames.CardsScreen);
        return Shown<UICardScreen>();
    }

    private UIStoreItem StoreTile(string entryId)
    {
        m_game.GoTo(ScreenNames.StoreScreen);
        return Shown<UIStoreScreen>().GetComponentsInChildren<UIStoreItem>()
            .Single(tile => Get<StoreItem>(tile, "item").Id == entryId);
    }

    /// <summary>
    /// Buys a card in the store: its tile opens the card's popup, whose buy button buys it.
    /// </summary>
    private void BuyCardInStore(string entryId, string cardId)
    {
        int owned = Game.CardManager.GetCardRecordAmount(cardId);
        m_game.Tap(StoreTile(entryId), "ClickPurchase");
        m_game.Tap(Shown<UICardStatsPopup>(), "PurchaseCard");
        m_game.RunFramesUntil(() => Game.CardManager.GetCardRecordAmount(cardId) > owned);
        Assert.True(Game.CardManager.GetCardRecordAmount(cardId) > owned);
        m_game.Scene.ScreenManager.CloseAllPopups();
        m_game.RunFrames(5);
    }

    private void Home()
    {
        m_game.Scene.ScreenManager.CloseAllPopups();
        m_game.GoTo(ScreenNames.HomeScreen);
    }

    [Fact]
    public void TheCardTabsListTheDriversPartsAndBoostsAndABoughtCardJoinsItsList()
    {
        SetCurrencies(1000, 0);
        CardManager cards = Game.CardManager;
        UICardScreen screen = OpenCardsScreen();

        var drivers = Shown<UICardsScreenDriversOverlay>();
        DriverCard[] uniqueDrivers = cards.GetUniqueDrivers().Where(driver => !driver.IsTestDriver).ToArray();
        Assert.Equal(uniqueDrivers.Select(driver => driver.GUID).OrderBy(id => id),
            drivers.GetComponentsInChildren<UIDriverList>().Single().GetComponentsInChildren<UILootCard>().Select(CardId).OrderBy(id => id));

        m_game.Tap(screen, "ShowVehicles");
        Assert.False(drivers.IsOpen);
        var lists = Shown<UICardsScreenComponentsOverlay>().GetComponentsInChildren<UICardList>();
        Assert.Equal(6, lists.Length);
        foreach (UICardList list in lists)
        {
            Assert.Equal(cards.GetUniqueComponents(list.m_componentType).Select(part => part.GUID).OrderBy(id => id),
                list.GetComponentsInChildren<UILootCard>().Select(CardId).OrderBy(id => id));
        }

        m_game.Tap(screen, "ShowBoosts");
        var boosts = Shown<UICardsScreenBoostsOverlay>().GetComponentsInChildren<UIBoost>();
        Assert.Equal(cards.OrderedBoosts.Select(boost => boost.GUID), boosts.Select(boost => Get<BoostCard>(boost, "m_boost").GUID));

        // A driver bought in the store shows in the drivers' list with its new count.
        BuyCardInStore("5e000000-0000-4000-8000-000000000004", k_harcourt);
        m_game.Tap(OpenCardsScreen(), "ShowDrivers");
        drivers = Shown<UICardsScreenDriversOverlay>();
        UILootCard harcourt = drivers.GetComponentsInChildren<UILootCard>().First(card => CardId(card) == k_harcourt);
        Assert.StartsWith("<b>" + cards.GetCardRecordAmount(k_harcourt) + "</b>/", Text(harcourt, "m_progressLabel"));
        Assert.Equal((long)cards.GetCardRecordAmount(k_harcourt), (long)ServerCard(k_harcourt)["amount"]);
        Assert.Equal(string.Format("<b>{0}</b> / {1}", cards.GetUniqueDrivers().Count(driver => cards.DoesOwnCard(driver.GUID)), cards.GetUniqueDrivers().Length),
            Text(drivers, "m_amount"));
        Home();
    }
}
