using System.Collections.Generic;
using QuaroLia;
using UnityEngine;

/// <summary>
/// A team's cards: two drivers and one car part of each type, kept as GUID and level (the cards'
/// levels, counted from 1). The player's loadout is kept in the save: Save stores its GUIDs and
/// Load reads them back at the levels the player has reached.
/// </summary>
public class TeamLoadout : ScriptableObject
{
    [SerializeField]
    private TeamLoadoutData m_data = new TeamLoadoutData();

    public TeamLoadoutData Data => m_data;

    public DriverCard Driver1
    {
        get { return GetCard<DriverCard>(m_data.m_driver1Component); }
        set { SetCard(m_data.m_driver1Component, value); }
    }

    public DriverCard Driver2
    {
        get { return GetCard<DriverCard>(m_data.m_driver2Component); }
        set { SetCard(m_data.m_driver2Component, value); }
    }

    /// <summary>
    /// The equipped parts' ratings; a new CarLoadout each time.
    /// </summary>
    public CarLoadout Car
    {
        get
        {
            return new CarLoadout
            {
                m_frontWing = ToCarComponent(GetEquippedItem(ComponentCard.CarpartType.FrontWing)),
                m_rearWing = ToCarComponent(GetEquippedItem(ComponentCard.CarpartType.RearWing)),
                m_suspension = ToCarComponent(GetEquippedItem(ComponentCard.CarpartType.Suspension)),
                m_brakes = ToCarComponent(GetEquippedItem(ComponentCard.CarpartType.Brakes)),
                m_engine = ToCarComponent(GetEquippedItem(ComponentCard.CarpartType.Engine)),
                m_gearbox = ToCarComponent(GetEquippedItem(ComponentCard.CarpartType.Gearbox))
            };
        }
    }

    /// <summary>
    /// Seconds the equipped parts add to a pit stop.
    /// </summary>
    public float PitStopTime => Car.PitStopTime();

    public int GetCarPowerLevel()
    {
        return Car.PowerLevel;
    }

    public ComponentCard GetEquippedItem(ComponentCard.CarpartType componentType)
    {
        return GetCard<ComponentCard>(GetSlot(componentType));
    }

    /// <summary>
    /// Puts the part in the slot of its type.
    /// </summary>
    public void SetEquippedComponent(ComponentCard component)
    {
        SetCard(GetSlot(component.ComponentType), component);
    }

    /// <summary>
    /// True when a card with this GUID is in the loadout, at any level.
    /// </summary>
    public bool IsEquipped(Card card)
    {
        if (card == null)
        {
            return false;
        }

        foreach (var slot in m_data.Cards())
        {
            if (slot.Guid == card.GUID)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// What the matchmaking request sends: each slot's card GUID by slot name.
    /// </summary>
    public Dictionary<string, object> ToGUIDDictionary()
    {
        return new Dictionary<string, object>
        {
            {"driver1", m_data.m_driver1Component.Guid},
            {"driver2", m_data.m_driver2Component.Guid},
            {"frontWing", m_data.m_frontWingComponent.Guid},
            {"rearWing", m_data.m_rearWingComponent.Guid},
            {"suspension", m_data.m_suspensionComponent.Guid},
            {"brakes", m_data.m_brakesComponent.Guid},
            {"engine", m_data.m_engineComponent.Guid},
            {"gearbox", m_data.m_gearboxComponent.Guid}
        };
    }

    /// <summary>
    /// Writes the loadout's GUIDs to the save and saves it.
    /// </summary>
    public void Save()
    {
        var save = ZalnoviaSaveManager<Save>.Current;

        save.m_driver1Guid = m_data.m_driver1Component.Guid;
        save.m_driver2Guid = m_data.m_driver2Component.Guid;
        save.m_frontWing1Guid = m_data.m_frontWingComponent.Guid;
        save.m_rearWing1Guid = m_data.m_rearWingComponent.Guid;
        save.m_suspension1Guid = m_data.m_suspensionComponent.Guid;
        save.m_brake1Guid = m_data.m_brakesComponent.Guid;
        save.m_engine1Guid = m_data.m_engineComponent.Guid;
        save.m_gearbox1Guid = m_data.m_gearboxComponent.Guid;

        SaveManager.Save();
    }

    /// <summary>
    /// Reads the GUIDs from the save, each at the level of the player's card; a slot the save has
    /// no GUID for keeps its card.
    /// </summary>
    public void Load()
    {
        var save = ZalnoviaSaveManager<Save>.Current;

        LoadSlot(m_data.m_driver1Component, save.m_driver1Guid);
        LoadSlot(m_data.m_driver2Component, save.m_driver2Guid);
        LoadSlot(m_data.m_frontWingComponent, save.m_frontWing1Guid);
        LoadSlot(m_data.m_rearWingComponent, save.m_rearWing1Guid);
        LoadSlot(m_data.m_suspensionComponent, save.m_suspension1Guid);
        LoadSlot(m_data.m_brakesComponent, save.m_brake1Guid);
        LoadSlot(m_data.m_engineComponent, save.m_engine1Guid);
        LoadSlot(m_data.m_gearboxComponent, save.m_gearbox1Guid);
    }

    private static void LoadSlot(CardIdentifier slot, string guid)
    {
        if (string.IsNullOrEmpty(guid))
        {
            return;
        }

        slot.Guid = guid;
        slot.Level = Mathf.Max(Game.CardManager.GetCardRecordLevel(guid), 1);
    }

    private CardIdentifier GetSlot(ComponentCard.CarpartType componentType)
    {
        switch (componentType)
        {
            case ComponentCard.CarpartType.FrontWing:
                return m_data.m_frontWingComponent;
            case ComponentCard.CarpartType.RearWing:
                return m_data.m_rearWingComponent;
            case ComponentCard.CarpartType.Brakes:
                return m_data.m_brakesComponent;
            case ComponentCard.CarpartType.Engine:
                return m_data.m_engineComponent;
            case ComponentCard.CarpartType.Suspension:
                return m_data.m_suspensionComponent;
            case ComponentCard.CarpartType.Gearbox:
                return m_data.m_gearboxComponent;
            default:
                throw new System.ArgumentOutOfRangeException(nameof(componentType), componentType, null);
        }
    }

    private static T GetCard<T>(CardIdentifier slot) where T : Card
    {
        return Game.CardManager.GetCard<T>(slot);
    }

    private static void SetCard(CardIdentifier slot, Card card)
    {
        slot.Guid = card.GUID;
        slot.Level = card.Level;
    }

    private static CarComponent ToCarComponent(ComponentCard card)
    {
        return new CarComponent
        {
            Guid = card.GUID,
            Name = card.Name,
            Level = card.Level,
            CardsToUpgrade = card.CardsToUpgrade,
            CoinsToUpgrade = card.CoinsToUpgrade,
            Series = card.Series,
            RARITY = card.Rarity,
            Reliability = card.Reliability,
            Power = card.Power,
            Aero = card.Aero,
            Grip = card.Grip,
            PitStopTime = card.PitStopTime
        };
    }
}
