using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class CardManager {
    //store prize card records - these are cards that the current user has
    //whereas the cards list property is all the cards that the app supports

    //Dictionary stores GUIDs as keys and CardRecords as Values.
    //We can do this because only one card record should exist per GUID, and it saves us having to
    //iterate over the list just to find whether or not the user owns a card
    /// <summary>
    /// To set the card record based on the card guid
    /// </summary>
    /// <param name="guid">Card guid</param>
    /// <param name="level">Card level</param>
    /// <param name="count">Card count</param>
    public void SetCardRecord(string guid, int level, int count) {
        if (string.IsNullOrEmpty(guid)) {
            ZalnoviaCore.LogError("[CardManager_User] - guid is null or empty when trying to set a card record!");
            return;
        }

        // Records are only kept for guids that match a known card, so card setup must run before
        // server records are applied.
        if (!DoesCardExist(guid)) {
            ZalnoviaCore.LogError("[CardManager_User] - Card with the guid '" + guid + "' does not exist!");
            return;
        }

        CardRecord record = null;

        if (!m_cardRecords.ContainsKey(guid)) {
            record = AddNewCardRecord(guid, count);
        } else {
            record = m_cardRecords[guid];
        }

        //store the values
        record.Level = level;
        record.Amount = count;

        // Recording the card also unlocks it, and a level of 0 is raised to 1 there, which also
        // raises the event.
        UnlockItem(guid, true);
    }

    /// <summary>
    /// To Add new card record based on the card guid with specified number
    /// </summary>
    /// <param name="guid">Card guid</param>
    /// <param name="count">To specify how much card guid to add</param>
    private CardRecord AddNewCardRecord(string guid, int count) {
        // A new record starts at level 0 with the given amount; its callers set or raise the level
        // afterwards.
        var record = new CardRecord(guid, k_defaultCardLevel, count);
        m_cardRecords.Add(guid, record);

        // No notifications come from the first deck load, so a fresh install does not flag every
        // owned card as new.
        if (!m_isInitialRecordLoad) {
            if (Game.CardManager.IsComponent(guid)) {
                switch (Game.CardManager.GetComponentType(guid)) {
                    case ComponentCard.CarpartType.Gearbox:
                        ZalnoviaSingleton<UINotificationManager>.Get.AddNewNotification(UINotificationGroup.GEARBOX,
                            guid); // Add a new gearbox component to the notification manager
                        break;
                    case ComponentCard.CarpartType.Brakes:
                        ZalnoviaSingleton<UINotificationManager>.Get.AddNewNotification(UINotificationGroup.BRAKES,
                            guid); // Add a new break component
                        break;
                    case ComponentCard.CarpartType.Engine:
                        ZalnoviaSingleton<UINotificationManager>.Get.AddNewNotification(UINotificationGroup.ENGINE,
                            guid); // Add a new engine component
                        break;
                    case ComponentCard.CarpartType.Suspension:
                        ZalnoviaSingleton<UINotificationManager>.Get.AddNewNotification(UINotificationGroup.SUSPENSION,
                            guid); // Add a new suspensions component
                        break;
                    case ComponentCard.CarpartType.FrontWing:
                        ZalnoviaSingleton<UINotificationManager>.Get.AddNewNotification(UINotificationGroup.FRONTWING,
                            guid); // Add a new frontwings card
                        break;
                    case ComponentCard.CarpartType.RearWing:
                        ZalnoviaSingleton<UINotificationManager>.Get.AddNewNotification(UINotificationGroup.REARWING,
                            guid); // Add a new rearwings card
                        break;
                    default:
                        // IsComponent was true, so an unhandled part type here means a part type
                        // with no notification group.
                        throw new ArgumentOutOfRangeException();
                }
            } else if (Game.CardManager.IsDriver(guid)) {
                // New drivers are not flagged while the first-time tutorial runs.
                if (!Game.FTUE.IsFtueRunning) {
                    ZalnoviaSingleton<UINotificationManager>.Get.AddNewNotification(UINotificationGroup.DRIVERS,
                        guid); // Add a new drivers card
                }
            } else if (Game.CardManager.IsBoost(guid)) {
            }
        }

        return record;
    }

    /// <summary>
    /// To Add card to its record. If record doesn't exist
    /// then will add new record with specified number
    /// </summary>
    /// <param name="guid">Card guid</param>
    /// <param name="count">To specify how much card guid to add only if a new record is created</param>
    public void AddCardsToRecord(string guid, int count = 1) {
        CardRecord record = null;

        // A new record gets exactly count and an existing one is raised by count, so both paths
        // add the same number.
        if (!m_cardRecords.ContainsKey(guid)) {
            record = AddNewCardRecord(guid, count);
        } else {
            record = m_cardRecords[guid];
            record.Amount += count;
        }

        UnlockItem(guid, true);
    }

    /// <summary>
    /// To reset card records
    /// If card record found with card guid, then remove it.
    /// </summary>
    public void ResetCardRecords() {
        // Starter guids survive a reset, so they are never lost between deck syncs.
        List<string> cardGuidList = new List<string>(GetDefaults());

        // Enumerating a copy of the dictionary lets entries be removed inside the loop without an
        // invalid-operation exception.
        foreach (KeyValuePair<string, CardRecord> kvp in m_cardRecords.Reverse()) {
            var key = kvp.Key;
            if (!cardGuidList.Contains(key)) {
                m_cardRecords.Remove(key);
            }
        }
    }

    /// <summary>
    /// Returns the card the user associated with card guid 
    /// </summary>
    /// <param name="guid">Card guid</param>
    public T GetPlayerCard<T>(string guid) where T : Card {
        //first get the level of the card record for this user
        var level = GetCardRecordLevel(guid);

        //now look for the card by this level
        var card = GetCard(guid, level);

        return card == null ? null : (T) card;
    }

    /// <summary>
    /// Returns the level of the card the user associated with card guid 
    /// </summary>
    /// <param name="guid">Card guid</param>
    public int GetCardRecordLevel(string guid) {
        //first get the level of the card record for this user
        var record = GetCardRecord(guid);

        if (record != null) {
            return record.Level;
        }

        return 0;
    }

    /// <summary>
    /// This function set card record level using card guid
    /// </summary>
    /// <param name="guid"> Card guid is pass for check card record guid existing in within list or not</param>
    /// <param name="level"> level of card that is sent to server which we useing in server to store value as level</param>
    public void SetCardRecordLevel(string guid, int level) {
        var record = GetCardRecord(guid);
        if (record != null) {
            record.Level = level;
        }
    }

    /// <summary>
    /// Return the amount of this card record for the current user.
    /// </summary>
    /// <param name="guid">card carecord guid</param>
    public int GetCardRecordAmount(string guid) {
        var record = GetCardRecord(guid);
        if (record != null) {
            return record.Amount;
        }

        return 0;
    }

    /// <summary>
    /// This function set card record amount using card guid
    /// </summary>
    /// <param name="guid"> Card guid is pass for check card record guid existing in within list or not</param>
    /// <param name="amount"> card amount that is sending to server</param>
    public void SetCardRecordAmount(string guid, int amount) {
        var record = GetCardRecord(guid);
        if (record != null) {
            record.Amount = amount;
        }
    }

    /// <summary>
    /// To cehck card guif for particular user by checking card record is empty or not.
    /// </summary>
    /// <returns><c>true</c>, if card guid for particular user is not empty, false otherwise.</returns>
    /// <param name="guid">check card record if card guid is not empty</param>
    public bool DoesOwnCard(string guid) {
        var record = GetCardRecord(guid);
        // Ownership means a record exists, even with an amount of 0.
        return record is null ? false : true;
    }

    /// <summary>
    /// To check notification for card guid
    /// </summary>
    /// <returns><c>true</c>, if card guid for particular user has notification, false otherwise.</returns>
    /// <param name="guid">guid how may card or guid is there we need to check notification for it.</param>
    public bool HasUINotification(string guid) {
        return ZalnoviaSingleton<UINotificationManager>.Get.GuidHasNotification(guid);
    }

    /// <summary>
    /// To Reset notification for the specified guid
    /// </summary>
    /// <param name="guid">check guid for particular user has notification, then clear it.</param>
    public void SetPlayerViewed(string guid) {
        if (ZalnoviaSingleton<UINotificationManager>.Get.GuidHasNotification(guid)) {
            ZalnoviaSingleton<UINotificationManager>.Get.ClearNotification(guid);
            EventRouter.Global.RouteEvent(F1EventCode.InventoryChanged);
        }
    }

    public int UpgradeableCardCount() {
        var count = 0;

        foreach (var kvp in m_cardRecords) {
            //the player doesn't have this card!
            if (kvp.Value.Amount == k_defaultCardLevel)
                continue;

            //get the card itself!
            var card = this.GetCard<Card>(kvp.Value);
            if (card != null) {
                //get the amount the player has
                var amount = kvp.Value.Amount;
                //get the amount required to upgrade 
                var required = card.CardsToUpgrade;

                // A required count of 0 marks the last level, which can no longer be upgraded.
                if (required > 0 && amount >= required) {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Gets the card record with this guid, returns null if none found.
    /// </summary>
    /// <returns>record</returns>
    private CardRecord GetCardRecord(string guid) {
        if (m_cardRecords.ContainsKey(guid)) {
            return m_cardRecords[guid];
        }

        return null;
    }


    /// <summary>
    /// Unlocks an item, if notPresent, count is increased to +1, triggers inventory changed event if true.
    /// </summary>
    /// <param name="guid"></param>
    /// <returns>record</returns>
    private void UnlockItem(string guid, bool shouldTriggerInventoryChanged = true) {
        // A guid with no record gets one at level 1 holding one card.
        if (!m_cardRecords.ContainsKey(guid)) {
            var record = new CardRecord(guid, k_defaultBoostLevel, 1);
            m_cardRecords.Add(guid, record);
        }

        //boosts would have a level of 0 here.
        if (m_cardRecords[guid].Level == k_defaultCardLevel) {
            m_cardRecords[guid].Level = k_defaultBoostLevel;
        }

        if (shouldTriggerInventoryChanged) {
            EventRouter.Global.RouteEvent(F1EventCode.InventoryChanged);
        }
    }

    public void ConsumeBoosts(string guid, int count = 1) {
        if (string.IsNullOrEmpty(guid)) {
            ZalnoviaCore.LogError("[CardManager_User_Boosts] - can't consume a boost with a null or empty guid");
            return;
        }

        // Counts below 1 are consumed as 1 rather than ignored.
        if (count < 1) {
            ZalnoviaCore.LogWarning("[CardManager_User_Boosts] - can't consume a boost with a count lower than 1");
            count = 1;
        }

        var record = GetCardRecord(guid);

        if (record != null) {
            // The amount never drops below 0 and the record is kept even when it reaches 0, so the
            // card still counts as owned.
            record.Amount = Mathf.Max(record.Amount - count, 0);
        }
    }
}
