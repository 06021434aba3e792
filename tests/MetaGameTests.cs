/*
 * Exercises cards, upgrades, crates and store purchases in the shared booted game. StoreEntry
 * builds a StoreItem from the server's storecontent reply, and Purchase turns the asynchronous
 * purchase callbacks into a bool by pumping frames. Each test reads balances and card counts,
 * performs one operation, then asserts the difference. Deltas are used because earlier tests may
 * already have changed the shared player's state; only the first test pins the starting content
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Cards, upgrades, crates and the store, in the booted game against the REST server stand-in.
/// </summary>
[Collection("Booted game")]
public class MetaGameTests
{
    /// <summary>
    /// Card GUIDs and a store entry id from the game content. The stock engine is expected to be
    /// owned from the start, and the rapid engine's entry is priced in soft currency.
    /// </summary>
    private const string k_stockEngine = "c0000000-0000-4000-8000-000000000031";
    private const string k_rapidEngine = "c0000000-0000-4000-8000-000000000032";
    private const string k_rapidEngineEntry = "5e000000-0000-4000-8000-000000000005";

    private readonly BootedGame m_game;

    public MetaGameTests(BootedGame game)
    {
        m_game = game;
    }

    /// <summary>
    /// Picks the one entry whose id matches from the server's storecontent list. Single throws when
    /// the id is missing or repeated.
    /// </summary>
    private StoreItem StoreEntry(string id)
    {
        var entries = (List<object>)m_game.Request("api/game/storecontent")["entries"];
        return new StoreItem(entries.Cast<Dictionary<string, object>>().Single(entry => (string)entry["id"] == id));
    }

    /// <summary>
    /// bought stays null until one of the two callbacks runs, and frames are pumped until then.
    /// Only the success callback makes the result true.
    /// </summary>
    private bool Purchase(StoreItem item)
    {
        bool? bought = null;
        BackendAPI.PurchaseStoreItem(item, () => bought = true, () => bought = false);
        m_game.RunFramesUntil(() => bought != null);
        return bought == true;
    }

    [Fact]
    public void ContentAndSyncGiveTheCardsAndTheStarterDeck()
    {
        CardManager cards = Game.CardManager;
        // The content must hold 12 unique components, 2 of them engines, with the rapid engine at
        // level 2 being Rare with power 23.
        Assert.Equal(12, cards.GetUniqueComponents().Length);
        Assert.Equal(2, cards.GetUniqueComponents(ComponentCard.CarpartType.Engine).Length);
        Assert.Equal(Rarity.Rare, cards.GetComponentCard(k_rapidEngine, 2).Rarity);
        Assert.Equal(23, cards.GetComponentCard(k_rapidEngine, 2).Power);
        Assert.True(cards.DoesOwnCard(k_stockEngine));
        Assert.Equal(1, cards.GetCardRecordLevel(k_stockEngine));
    }

    [Fact]
    public void ASoftCurrencyPurchaseSpendsTheCurrencyAndAnUpgradeRaisesTheLevel()
    {
        CardManager cards = Game.CardManager;
        StoreItem rapidEngines = StoreEntry(k_rapidEngineEntry);
        Assert.True(rapidEngines.IsPriceSoftCurrency);
        int coins = Game.SessionState.SoftCurrency;
        int owned = cards.GetCardRecordAmount(k_rapidEngine);

        Assert.True(Purchase(rapidEngines));
        // For example, 500 coins and a price of 200 must leave 300. The rapid engine count rises
        // by the entry's Amount.
        Assert.Equal(coins - rapidEngines.SoftCurrencyPrice, Game.SessionState.SoftCurrency);
        Assert.Equal(owned + rapidEngines.Amount, cards.GetCardRecordAmount(k_rapidEngine));

        int level = cards.GetCardRecordLevel(k_rapidEngine);
        // The upgrade costs are read from the card before upgrading, and the balances are re-read
        // after the purchase, so the deltas below refer to this step alone.
        ComponentCard card = cards.GetPlayerCard<ComponentCard>(k_rapidEngine);
        coins = Game.SessionState.SoftCurrency;
        owned = cards.GetCardRecordAmount(k_rapidEngine);
        bool? upgraded = null;
        cards.UpgradeItem(k_rapidEngine, success => upgraded = success);
        m_game.RunFramesUntil(() => upgraded != null);

        Assert.True(upgraded);
        Assert.Equal(level + 1, cards.GetCardRecordLevel(k_rapidEngine));
        // A successful upgrade takes CardsToUpgrade copies and CoinsToUpgrade coins together, and
        // raises the level by exactly one.
        Assert.Equal(owned - card.CardsToUpgrade, cards.GetCardRecordAmount(k_rapidEngine));
        Assert.Equal(coins - card.CoinsToUpgrade, Game.SessionState.SoftCurrency);
    }

    [Fact]
    public void AnUpgradeWithoutTheCardsIsRefused()
    {
        CardManager cards = Game.CardManager;
        // A card the player is not expected to hold in enough copies. The refusal must report
        // false and leave the coins untouched.
        const string rapidGearbox = "c0000000-0000-4000-8000-000000000052";
        int coins = Game.SessionState.SoftCurrency;

        bool? upgraded = null;
        cards.UpgradeItem(rapidGearbox, success => upgraded = success);
        m_game.RunFramesUntil(() => upgraded != null);

        Assert.False(upgraded);
        Assert.Equal(coins, Game.SessionState.SoftCurrency);
    }

    [Fact]
    public void AnOpenedFreeCrateAddsItsCards()
    {
        CrateManager crates = CrateManager.Get;
        Assert.True(crates.IsFreeCrateAvailable);
        // Sums the owned copies over every component and driver card, so a crate spreading its
        // cards over several kinds still counts in full.
        int before = Game.CardManager.GetUniqueComponents().Concat<Card>(Game.CardManager.GetUniqueDrivers())
            .Sum(card => Game.CardManager.GetCardRecordAmount(card.GUID));

        bool opened = false;
        crates.OpenFreeCrate(() => opened = true);
        m_game.RunFramesUntil(() => opened);

        int after = Game.CardManager.GetUniqueComponents().Concat<Card>(Game.CardManager.GetUniqueDrivers())
            .Sum(card => Game.CardManager.GetCardRecordAmount(card.GUID));
        // The free crate must add exactly four cards in total, and it must not be available a
        // second time.
        Assert.Equal(before + 4, after);
        Assert.False(crates.IsFreeCrateAvailable);
    }
}
