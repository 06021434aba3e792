// Stand-in for the game's race simulation (the race server's library is not here): a race the game
// runs itself (FakeServer), against the simulation's cars.
using System;
using System.Collections.Generic;
using QuaroLia;
using QuaroLia.Messages;
using Zalnovia.Core.UDP;

public class LocalRace : ServerRace
{
    private readonly Dictionary<string, int> m_purchases = new Dictionary<string, int>();

    public LocalRace(F1ServerRaceInitializationObject init) : base(init)
    {
    }

    public override void HandleClientMessage(int teamIndex, UDPMessageBase message)
    {
        if (message is PurchaseBoosts)
        {
            buyBoosts(teamIndex, (PurchaseBoosts)message);
            return;
        }
        base.HandleClientMessage(teamIndex, message);
    }

    /// <summary>
    /// The player's boosts come with every kind the game knows; how many the player holds is the
    /// game's card record, as the client reads it when it fits one.
    /// </summary>
    protected override ServerCar.ServerBoost findBoost(int teamIndex, Guid boostId)
    {
        ServerCar.ServerBoost boost = base.findBoost(teamIndex, boostId);
        if (boost != null)
        {
            boost.Owned = Game.CardManager.GetCardRecordAmount(boost.Guid);
        }
        return boost;
    }

    /// <summary>
    /// Boosts bought before the race, as the race server buys them: the REST server charges the
    /// player for the store entry and adds its boosts, and the player is told. The request carries
    /// how many times the player has bought from the entry in this race: one already answered is
    /// not charged again; one the player cannot afford gets no answer.
    /// </summary>
    private void buyBoosts(int teamIndex, PurchaseBoosts purchase)
    {
        string entryId = purchase.StoreEntryId.ToString();
        int bought;
        m_purchases.TryGetValue(entryId, out bought);
        StoreItem item = ZalnoviaSingleton<StoreManager>.Get.GetItemByGuid(entryId);
        if (purchase.Amount != bought || item == null)
        {
            return;
        }
        m_purchases[entryId] = bought + 1;
        var payload = new Dictionary<string, object> { { "storeEntryId", entryId }, { "currencyType", item.CurrencyType } };
        ZalnoviaBackend.Get.Execute("api/game/purchasestoreentry", Game.ContentManager.GlobalHash, payload, response =>
        {
            var user = (IDictionary<string, object>)response["user"];
            send(teamIndex, new BoostPurchased(entryId, item.ItemId, item.Amount, System.Convert.ToInt32(user[item.CurrencyType])));
        }, (status, error) => m_purchases[entryId] = bought, 0);
    }
}
