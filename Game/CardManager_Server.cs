/*
 * Loads the card catalogue and the player's deck from server replies, and sends upgrade and
 * debug-add requests. SetCardDataFromServer replaces all raw data lists with parsed rows, one per
 * guid and level, then calls SetupCards and UnlockDefaultItems. That must happen before any deck
 * parse, because ParseServerCardRecord calls GetType, which throws for guids absent from the data,
 * and SetCardRecord rejects guids with no built card. SetDeckFromServer trims records down to the
 * defaults and then re-adds the owned ones. The two coroutines wait on m_networkInterface, created
 * in Awake_Server, then update records from the reply and report success through a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class CardManager {
    // Server interface
    private ICardManagerNetworkInterface m_networkInterface;


    //the deck data is sent back as a dictionary of lists of card records
    private const string k_deckKey = "deck";

    //log into server, this key contains car parts data, including levels and guids
    private const string k_carpartsKey = "carparts";

    //log into server, this key contains drivers data, including levels and guids
    private const string k_driversKey = "drivers";

    //log into server, this key contains boosts data, including levels and guids
    private const string k_boostsKey = "boosts";

    /// <summary>
    /// Field names inside a card record; k_guidKey and k_amountKey are also used as request
    /// argument names.
    /// </summary>
    private const string k_guidKey = "cardId";
    private const string k_levelKey = "level";
    private const string k_amountKey = "amount";


    private void Awake_Server() {
        m_networkInterface = new CardManagerRestNetworkInterface();
    }

    /// <summary>
    /// ClearData runs first, so each call replaces the catalogue rather than appending to it.
    /// </summary>
    public void SetCardDataFromServer(ResponseHelper data) {
        ClearData();

        // Parse Component data
        var unparsedComponents = data.GetList<IDictionary<string, object>>(k_carpartsKey);
        // Each part entry holds one stats dictionary per level. List position j becomes level j+1,
        // so the server list must be in level order. Name, rarity and series are shared by every
        // level of the part.
        for (var i = 0; i < unparsedComponents.Count; i++) {
            var responseHelper = new ResponseHelper(unparsedComponents[i]);

            var guid = responseHelper.GetString("id", string.Empty);
            var name = responseHelper.GetString("name", string.Empty);
            var rarity = (Rarity) responseHelper.GetInt("rarity", 0);
            var series = responseHelper.GetInt("series", 0);
            var type = (ComponentCard.CarpartType) responseHelper.GetInt("carPartType", 0);
            var levels = responseHelper.GetList<IDictionary<string, object>>("carPartStatsPerLevel");
            var components = new List<CarComponent>(levels.Count);

            for (var j = 0; j < levels.Count; j++) {
                var levelStats = levels[j];
                var levelResponseHelper = new ResponseHelper(levelStats);
                var reliability = levelResponseHelper.GetInt("reliability", 0);
                var power = levelResponseHelper.GetInt("power", 0);
                var aero = levelResponseHelper.GetInt("aero", 0);
                var grip = levelResponseHelper.GetInt("grip", 0);
                var pitStopTime = levelResponseHelper.GetFloat("pitStopTime", 0f);
                var cardsToUpgrade = levelResponseHelper.GetInt("cardsToUpgrade", 0);
                var softCurrencyToUpgrade = levelResponseHelper.GetInt("softCurrencyToUpgrade", 0);

                CarComponent component = new CarComponent();
                component.Guid = guid;
                component.Name = name;
                // The first stats entry becomes level 1, matching the level GetCard uses by
                // default.
                component.Level = j + 1;
                component.RARITY = rarity;
                component.Series = series;

                component.Reliability = reliability;
                component.Power = power;
                component.Aero = aero;
                component.Grip = grip;
                component.PitStopTime = pitStopTime;
                component.CardsToUpgrade = cardsToUpgrade;
                component.CoinsToUpgrade = softCurrencyToUpgrade;
                components.Add(component);
            }

            // A carPartType outside the six slots matches no case, so its rows are dropped and the
            // part never gets cards.
            switch (type) {
                case ComponentCard.CarpartType.FrontWing:
                    m_frontwingData.AddRange(components);
                    break;
                case ComponentCard.CarpartType.RearWing:
                    m_rearWingData.AddRange(components);
                    break;
                case ComponentCard.CarpartType.Brakes:
                    m_brakeData.AddRange(components);
                    break;
                case ComponentCard.CarpartType.Engine:
                    m_engineData.AddRange(components);
                    break;
                case ComponentCard.CarpartType.Suspension:
                    m_suspensionData.AddRange(components);
                    break;
                case ComponentCard.CarpartType.Gearbox:
                    m_gearboxData.AddRange(components);
                    break;
            }
        }

        // Parse Driver data
        var unparsedDrivers = data.GetList<IDictionary<string, object>>(k_driversKey);
        // Drivers follow the same layout as parts: shared identity fields plus a per-level stats
        // list.
        for (var i = 0; i < unparsedDrivers.Count; i++) {
            var responseHelper = new ResponseHelper(unparsedDrivers[i]);
            var guid = responseHelper.GetString("id", string.Empty);
            var name = responseHelper.GetString("name", string.Empty);
            var rarity = (Rarity) responseHelper.GetInt("rarity", 0);

            var series = responseHelper.GetInt("series", 0);

            var icon = responseHelper.GetString("icon", string.Empty);
            var levels = responseHelper.GetList<IDictionary<string, object>>("driverStatsPerLevel");
            var levelsData = new List<DriversData>(levels.Count);
            for (var j = 0; j < levels.Count; j++) {
                var levelStats = levels[j];
                var levelResponseHelper = new ResponseHelper(levelStats);
                var overtake = levelResponseHelper.GetInt("overtaking", 0);
                var block = levelResponseHelper.GetInt("blocking", 0);
                var smooth = levelResponseHelper.GetInt("smoothness", 0);
                var fuelUse = levelResponseHelper.GetInt("fuelUse", 0);
                var tyreUse = levelResponseHelper.GetInt("tyreUse", 0);
                var wetweather = levelResponseHelper.GetInt("wetWeatherability", 0);
                var cardsToUpgrade = levelResponseHelper.GetInt("cardsToUpgrade", 0);
                var softCurrencyToUpgrade = levelResponseHelper.GetInt("softCurrencyToUpgrade", 0);

                DriversData driverData = new DriversData();
                driverData.Guid = guid;
                driverData.Name = name;
                // The tag is the three characters after the first space, upper-cased, so a name
                // with a single space followed by "abcd" gives "ABC"; a name with no space starts
                // at index 0, and fewer than three characters after that point give a shorter
                // tag.
                var tagStart = name.IndexOf(' ') + 1;
                driverData.Tagname = name.Substring(tagStart, Math.Min(3, name.Length - tagStart)).ToUpper();
                // Level comes from list position, as for parts.
                driverData.Level = j + 1;
                driverData.RARITY = rarity;
                driverData.Series = series;
                driverData.Icon = icon;

                driverData.Overtaking = overtake;
                driverData.Blocking = block;
                driverData.Smoothness = smooth;
                driverData.Fueluse = fuelUse;
                driverData.Tyreuse = tyreUse;
                driverData.Wetweatherability = wetweather;
                driverData.Cardstoupgrade = cardsToUpgrade;
                driverData.Coinstoupgrade = softCurrencyToUpgrade;
                levelsData.Add(driverData);
            }

            m_driverData.AddRange(levelsData);
        }

        // Parse Boost Data
        var unparsedBoosts = data.GetList<IDictionary<string, object>>(k_boostsKey);
        // Boosts have no per-level list. The name field fills both the internal name and the
        // localisation key, and a tier missing from the reply defaults to 0, which
        // GetModifierForTier turns into a 0 modifier.
        for (var i = 0; i < unparsedBoosts.Count; i++) {
            var boost = new BoostsData();
            var unparsedBoost = unparsedBoosts[i];
            var boostsResponse = new ResponseHelper(unparsedBoost);
            boost.Guid = boostsResponse.GetString("id", string.Empty);
            boost.Internalname = boostsResponse.GetString("name", string.Empty);
            boost.Namelocalisationkey = boostsResponse.GetString("name", string.Empty);
            boost.Description = boostsResponse.GetString("description", string.Empty);
            boost.Icon = boostsResponse.GetString("icon", string.Empty);
            boost.Overtaketier = boostsResponse.GetInt("overtakeTier", 0);
            boost.Blocktier = boostsResponse.GetInt("blockTier", 0);
            boost.Griptier = boostsResponse.GetInt("gripTier", 0);
            boost.Speedtier = boostsResponse.GetInt("speedTier", 0);
            boost.Cornerstier = boostsResponse.GetInt("cornersTier", 0);
            boost.Wetnesstier = boostsResponse.GetInt("wetnessTier", 0);
            boost.Tyreusetier = boostsResponse.GetInt("tyreUseTier", 0);
            boost.Fuelusetier = boostsResponse.GetInt("fuelUseTier", 0);


            m_boostData.Add(boost);
        }

        // Cards are rebuilt from the new rows, then the defaults get records, with a single
        // InventoryChanged sent at the end.
        SetupCards();
        UnlockDefaultItems();
    }


    /// <summary>
    /// parse cards based on the responsebody
    /// </summary>
    /// <param name="responseData"></param>
    public void SetDeckFromServer(IDictionary<string, object> responseData) {
        Debug.Log("[CardManager] - Set card manager deck from server");
        
        // Drops every record except the eight default guids before parsing, so an owned card
        // absent from this reply is forgotten.
        ResetCardRecords();

        var contentHelper = new ResponseHelper(responseData);

        if (contentHelper.ContainsKey(k_deckKey)) {
            var deckHelper = new ResponseHelper(contentHelper.GetDictionary(k_deckKey));

            // Drivers and boosts are read only when the carparts key is present in the deck.
            if (deckHelper.ContainsKey(k_carpartsKey)) {
                UpdateOwnedCards(deckHelper, k_carpartsKey);
                UpdateOwnedCards(deckHelper, k_driversKey);

                UpdateOwnedBoosts(deckHelper, k_boostsKey);
            }
        } else
            Debug.LogWarning("[CardManager_Server] - No deck data contained in server sync response.");

        // Cleared even when the reply had no deck, so records created from now on raise UI
        // notifications.
        m_isInitialRecordLoad = false;
    }


    /// <summary>
    /// update "player cards" which is from the server
    /// </summary>
    /// <param name="deckHelper">deck helper</param>
    /// <param name="cardKey">deck key</param>
    public void UpdateOwnedCards(ResponseHelper deckHelper, string cardKey) {
        // foreach casts each element to IDictionary<string, object>, so an element of another type
        // throws InvalidCastException.
        var cardsList = deckHelper.GetList<object>(cardKey);
        foreach (IDictionary<string, object> cardsDic in cardsList) {
            ParseServerCardRecord(cardsDic);
        }
    }

    /// <summary>
    /// update "player cards" which is from the server
    /// </summary>
    /// <param name="deckHelper">deck helper</param>
    /// <param name="boostsKey">deck key</param>
    public void UpdateOwnedBoosts(ResponseHelper deckHelper, string boostsKey) {
        // A missing boosts key only logs a warning, leaving boost records at whatever
        // ResetCardRecords kept.
        if (deckHelper.ContainsKey(boostsKey)) {
            var cardsList = deckHelper.GetList<object>(boostsKey);
            foreach (IDictionary<string, object> cardsDic in cardsList) {
                ParseServerBoostRecord(cardsDic);
            }
        } else {
            Debug.LogWarning("No boosts in server response, looking for: " + boostsKey);
        }
    }

    /// <summary>
    /// An empty guid fails at once through the callback. Otherwise the result arrives only after
    /// the coroutine finishes.
    /// </summary>
    public void DebugAddCard(string guid, int amountToAdd, Action<bool> onComplete) {
        if (string.IsNullOrEmpty(guid)) {
            Debug.LogError("[CardManager_Server] - Trying to debug add a card with a null or empty guid!");

            onComplete?.Invoke(false);

            return;
        }

        StartCoroutine(OnDebugAddCard(guid, amountToAdd, onComplete));
    }


    /// <summary>
    /// Same flow as DebugAddCard: an empty guid fails at once through the callback, otherwise the
    /// coroutine reports later.
    /// </summary>
    public void UpgradeItem(string guid, Action<bool> onComplete) {
        if (string.IsNullOrEmpty(guid)) {
            Debug.LogError("[CardManager_Server] - Trying to debug add a card with a null or empty guid!");

            onComplete?.Invoke(false);

            return;
        }

        StartCoroutine(OnUpgradeItem(guid, onComplete));
    }

    /// <summary>
    /// Input that is not a list leaves the records untouched and sends no event.
    /// </summary>
    public void UpdateCardRecordsFromServer(object serverRecords) {
        var actualRecordsList = serverRecords as IList<object>;
        if (actualRecordsList != null) {
            foreach (var record in actualRecordsList) {
                ParseServerCardRecord(record as Dictionary<string, object>);
            }

            EventRouter.Global.RouteEvent(F1EventCode.InventoryChanged);
        }
    }


    /// <summary>
    /// The network coroutine writes its reply into response. Having no errorCode key is the only
    /// success test.
    /// </summary>
    private IEnumerator OnDebugAddCard(string guid, int amountToAdd, Action<bool> OnComplete) {
        Debug.Log("[CardManager_Server] - Debug add card with guid '" + guid + "'.");

        var success = false;

        var args = new Dictionary<string, object>();
        args.Add(k_guidKey, guid);
        args.Add(k_amountKey, amountToAdd);

        var response = new Dictionary<string, object>();

        yield return StartCoroutine(
            m_networkInterface.debugAddCard(
                args, response));

        if (!response.ContainsKey("errorCode")) {
            var content = new ResponseHelper(response);
            var cardRecordData = content.GetDictionary("cardRecord");

            //parse the card record
            ParseServerCardRecord(cardRecordData);

            success = true;
            EventRouter.Global.RouteEvent(F1EventCode.CardsChanged);
        }

        OnComplete?.Invoke(success);

        yield return null;
    }

    /// <summary>
    /// Server levels start at 0, so adding 1 gives the card level; for example, level 2 in the
    /// reply becomes card level 3. A missing level defaults to 0 for parts and drivers (card level
    /// 1) and to 1 for boosts (card level 2).
    /// </summary>
    private void ParseServerCardRecord(IDictionary<string, object> serverRecord) {
        var cardHelper = new ResponseHelper(serverRecord);

        var guid = cardHelper.GetString(k_guidKey, string.Empty);
        //a card starting level is different, depending on if it's a boost card
        var cardType = GetType(guid);
        var startLevel = cardType == Card.Type.Boost ? k_defaultBoostLevel : k_defaultCardLevel;
        //THIS is where we can change record levels to card levels 
        var level = cardHelper.GetInt(k_levelKey, startLevel) + 1;
        var amount = cardHelper.GetInt(k_amountKey, 0);

        this.SetCardRecord(guid, level, amount);
    }
    
    /// <summary>
    /// Any level in the reply is ignored, and the record is always set to level 1.
    /// </summary>
    private void ParseServerBoostRecord(IDictionary<string, object> boostRecord) {
        var boostHelper = new ResponseHelper(boostRecord);

        var guid = boostHelper.GetString(k_guidKey, string.Empty);

        var amount = boostHelper.GetInt(k_amountKey, 0);

        //boost data is presented to us as oldschool, server side level set
        this.SetCardRecord(guid, k_defaultBoostLevel, amount);
    }

    /// <summary>
    /// The card is fetched at level 1 before the request, so the analytics values (CoinsToUpgrade,
    /// name, rarity, type) come from the level-1 card.
    /// </summary>
    private IEnumerator OnUpgradeItem(string guid, Action<bool> OnComplete) {
        Debug.Log("[CardManager_Server] - Upgrade card with guid '" + guid + "'.");

        var card = GetCard(guid);

        var success = false;

        var args = new Dictionary<string, object>();
        args.Add(k_guidKey, guid);

        var response = new Dictionary<string, object>();

        yield return StartCoroutine(
            m_networkInterface.upgradeCard(
                args, response));

        var responseData = new ResponseHelper(response);

        // Only on success is the record updated and analytics and CardsChanged sent; on failure,
        // the callback alone reports false.
        if (!responseData.ContainsKey("errorCode")) {

            var cardData = responseData.GetDictionary("card");
            //update the card record with this latest information
            ParseServerCardRecord(cardData);

            //Tracking upgrade purchases to GA
            ZalnoviaSingleton<AnalyticsCollector>.Get.CurrencySpent("Coins", card.CoinsToUpgrade, "CardUpgrade");
            var itemName = card.Name;
            var itemType = card.CardType.ToString();
            var itemRarity = card.Rarity.ToString();
            ZalnoviaSingleton<AnalyticsCollector>.Get.UpgradePurchased(itemName, itemRarity, itemType, guid);

            // Notify any listeners of cards changing!
            EventRouter.Global.RouteEvent(F1EventCode.CardsChanged);

            success = true;
        }

        OnComplete?.Invoke(success);

        yield return null;
    }
}
