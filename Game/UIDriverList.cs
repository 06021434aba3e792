/*
 * Fills a set of loot cards with every unique driver except test drivers. Each card shows the
 * player's copy of the driver, its amount and its level, and drivers in the player's loadout are
 * marked with their car slot. Card objects are rebuilt only when the driver count changes;
 * otherwise the existing cards are refilled in order.
 */
using System.Collections.Generic;
using System.Linq;
using QuaroLia;
using UnityEngine;

public class UIDriverList : MonoBehaviour
{
    public UILootCard cardPrefab;

    private List<UILootCard> lootCards = new List<UILootCard>();

    public void Refresh()
    {
        CardManager cardManager = Game.CardManager;
        TeamLoadout playerLoadout = Game.SeriesList.GetPlayerLoadout();
        List<DriverCard> drivers = new List<DriverCard>(cardManager.GetUniqueDrivers());

        // Remove the test driver...
        for (int i = drivers.Count - 1; i >= 0; i--)
        {
            if (drivers[i].IsTestDriver)
                drivers.RemoveAt(i);
        }

        // OrderBy is stable, so the second sort by Series keeps the Rarity order inside each
        // series. Drivers end up grouped by series, then by rarity.
        drivers = drivers.OrderBy((DriverCard card) => card.Rarity)
        .OrderBy((DriverCard card) => card.Series)
        .ToList();


        // A count change destroys all existing cards and creates one per driver. With the same
        // count, the old cards are only refilled.
        if (lootCards.Count != drivers.Count)
        {
            foreach (var c in lootCards)
            {
                if (c != null)
                    GameObject.Destroy(c.gameObject);
            }
            lootCards.Clear();

            for (int j = 0; j < drivers.Count; j++)
            {
                UILootCard uiLootCard = Object.Instantiate(cardPrefab, Vector3.zero, Quaternion.identity, transform);
                uiLootCard.name = $"{gameObject.name} - Driver {j}";
                uiLootCard.transform.localPosition = Vector3.zero;
                lootCards.Add(uiLootCard);
            }
        }

        for (int k = 0; k < drivers.Count; k++)
        {
            UILootCard uiLootCard2 = lootCards[k];
            DriverCard driverCard = drivers[k];
            string guid = driverCard.GUID;

            int record = cardManager.GetCardRecordAmount(guid);
            int cardRecordLevel = cardManager.GetCardRecordLevel(guid);
            DriverCard playerCard = cardManager.GetPlayerCard<DriverCard>(guid);

            uiLootCard2.SetDriver(playerCard, record, cardRecordLevel, false);
            uiLootCard2.SetCardName(driverCard.ShortFirstLongLastName);

            // If this card belongs to the player, note the driver position
            if (guid == playerLoadout.Driver1.GUID)
            {
                // Slot 0 is loadout Driver1 and slot 1 is Driver2. Other drivers get no vehicle
                // mark.
                uiLootCard2.SetDriverVehicle(0);
            }
            else if (guid == playerLoadout.Driver2.GUID)
            {
                uiLootCard2.SetDriverVehicle(1);
            }
        }
    }
}
