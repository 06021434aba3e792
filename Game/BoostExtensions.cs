/*
 * Turns a boost card's per-effect tier numbers into modifier objects and numeric values.
 * BoostModifier pairs an effect type with a tier and derives three things from them: a
 * localisation key from a static map, a Roman-numeral label, and a float read from the matching
 * per-effect table on Game.CardManager through GetModifierForTier. BoostsExtensions.Modifiers
 * builds one BoostModifier for each effect whose tier on the card is above zero. The per-effect
 * extension methods go straight to the same CardManager tables for a single effect. Both paths
 * read the shared Game.CardManager at call time, so it must be set up before any value is asked
 * for.
 */
using System.Collections.Generic;
using System.Linq;

// A boost modifier is composed of an effect type and an increasing tier level
public class BoostModifier
{
	public BoostModifier(BoostEffectType type, int tier)
	{
		this.Type = type;
		this.Tier = tier;
	}

	public BoostEffectType Type { get; private set; }
	public int Tier { get; private set; }

	public LocalisationKeys NameLocalisationKey
	{
		get
		{
			// Throws if Type has no entry; the map covers the eight effect types handled by Value,
			// plus None.
			return m_effectLocKeys[Type];
		}
	}

	/// <summary>
	/// Tier is one-based and must lie between 1 and 10: tier 3 reads tiers[2], giving "III".
	/// </summary>
	public string TierDisplayName => BoostModifier.tiers[Tier - 1];
	
	public float Value
	{
		get
		{
			switch (Type) {
				case BoostEffectType.Overtake:
					return Game.CardManager.Overtake.GetModifierForTier(Tier);
				case BoostEffectType.Block:
					return Game.CardManager.Block.GetModifierForTier(Tier);
				case BoostEffectType.Grip:
					return Game.CardManager.Grip.GetModifierForTier(Tier);
				case BoostEffectType.Speed:
					return Game.CardManager.Speed.GetModifierForTier(Tier);
				case BoostEffectType.Corners:
					return Game.CardManager.Corners.GetModifierForTier(Tier);
				case BoostEffectType.Wetness:
					return Game.CardManager.Wetness.GetModifierForTier(Tier);
				case BoostEffectType.TyreUse:
					return Game.CardManager.TyreUse.GetModifierForTier(Tier);
				case BoostEffectType.FuelUse:
					return Game.CardManager.FuelUse.GetModifierForTier(Tier);
			}
			// None, or any type without a case above, gives a zero modifier.
			return 0;
		}
	}

	private static string[] tiers = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };
	
	private static readonly Dictionary<BoostEffectType, LocalisationKeys> m_effectLocKeys = new Dictionary<BoostEffectType, LocalisationKeys>
	{
		{BoostEffectType.Block, LocalisationKeys.BOOST_EFFECT_BLOCK_NAME},
		{BoostEffectType.Corners, LocalisationKeys.BOOST_EFFECT_CORNERS_NAME},
		{BoostEffectType.FuelUse, LocalisationKeys.BOOST_EFFECT_FUEL_USE_NAME},
		{BoostEffectType.Grip, LocalisationKeys.CARD_STAT_GRIP},
		{BoostEffectType.Overtake, LocalisationKeys.BOOST_EFFECT_OVERTAKE_NAME},
		{BoostEffectType.Speed, LocalisationKeys.BOOST_EFFECT_SPEED_NAME},
		{BoostEffectType.TyreUse, LocalisationKeys.BOOST_EFFECT_TYRE_USE_NAME},
		{BoostEffectType.Wetness, LocalisationKeys.RACE_SCREEN_WETNESS},
		{BoostEffectType.None, LocalisationKeys.None},
	};
}

// Extension methods for BoostCard, which retrieve modifiers for each type of boost
public static class BoostsExtensions
{
	/// <summary>
	/// Effects with a tier of zero or below are left out, and the order comes from the checks
	/// below, not from the card. For example, a card with GripTier 2 and SpeedTier 1 yields Grip
	/// then Speed, labelled II and I. A card with no tiers yields an empty array, and a null card
	/// is not guarded here.
	/// </summary>
	public static BoostModifier[] Modifiers(this BoostCard boostCard)
	{
		var modifiers = new List<BoostModifier>();
		
		if (boostCard.BlockTier > 0)
			modifiers.Add(new BoostModifier(BoostEffectType.Block, boostCard.BlockTier));
		if (boostCard.CornersTier > 0)
			modifiers.Add(new BoostModifier(BoostEffectType.Corners, boostCard.CornersTier));
		if (boostCard.FuelUseTier > 0)
			modifiers.Add(new BoostModifier(BoostEffectType.FuelUse, boostCard.FuelUseTier));
		if (boostCard.GripTier > 0)
			modifiers.Add(new BoostModifier(BoostEffectType.Grip, boostCard.GripTier));
		if (boostCard.OvertakeTier > 0)
			modifiers.Add(new BoostModifier(BoostEffectType.Overtake, boostCard.OvertakeTier));
		if (boostCard.SpeedTier > 0)
			modifiers.Add(new BoostModifier(BoostEffectType.Speed, boostCard.SpeedTier));
		if (boostCard.TyreUseTier > 0)
			modifiers.Add(new BoostModifier(BoostEffectType.TyreUse, boostCard.TyreUseTier));
		if (boostCard.WetnessTier > 0)
			modifiers.Add(new BoostModifier(BoostEffectType.Wetness, boostCard.WetnessTier));

		return modifiers.ToArray();
	}

	/// <summary>
	/// A null card gives 0, but a tier of zero is passed on unchanged, so its value is whatever
	/// GetModifierForTier returns for it. The other per-effect methods below follow the same
	/// pattern.
	/// </summary>
	public static float OvertakeModifier(this BoostCard boostCard)
	{
		var cm = Game.CardManager;
		return boostCard == null ? 0f : cm.Overtake.GetModifierForTier(boostCard.OvertakeTier);
	}

	public static float BlockModifier(this BoostCard boostCard)
	{
		var cm = Game.CardManager;
		return boostCard == null ? 0f : cm.Block.GetModifierForTier(boostCard.BlockTier);
	}

	public static float GripModifier(this BoostCard boostCard)
	{
		var cm = Game.CardManager;
		return boostCard == null ? 0f : cm.Grip.GetModifierForTier(boostCard.GripTier);
	}

	public static float SpeedModifier(this BoostCard boostCard)
	{
		var cm = Game.CardManager;
		return boostCard == null ? 0f : cm.Speed.GetModifierForTier(boostCard.SpeedTier);
	}

	public static float CornersModifier(this BoostCard boostCard)
	{
		var cm = Game.CardManager;
		return boostCard == null ? 0f : cm.Corners.GetModifierForTier(boostCard.CornersTier);
	}

	public static float WetnessModifier(this BoostCard boostCard)
	{
		var cm = Game.CardManager;
		return boostCard == null ? 0f : cm.Wetness.GetModifierForTier(boostCard.WetnessTier);
	}

	public static float TyreUseModifier(this BoostCard boostCard)
	{
		var cm = Game.CardManager;
		return boostCard == null ? 0f : cm.TyreUse.GetModifierForTier(boostCard.TyreUseTier);
	}

	public static float FuelUseModifier(this BoostCard boostCard)
	{
		var cm = Game.CardManager;
		return boostCard == null ? 0f : cm.FuelUse.GetModifierForTier(boostCard.FuelUseTier);
	}
}
