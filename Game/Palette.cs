/*
 * Holds the game's shared visual lookup data as a Unity asset: colours, sprites and materials set
 * in the Inspector for tyres, teams, card rarities, car parts, crates, weather, boosts, race
 * weekend rounds and offers. A caller passes a game value such as a tyre type, team, rarity or
 * crate type, and a lookup method picks the matching field with a switch or a linear search of an
 * array. GetColor is the single entry point keyed by EItemType, and that is how UI tinting reaches
 * these colours. Each method has its own rule for unknown input: some throw, and others return
 * magenta, white, clear, null or a default array entry.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Palette : ScriptableObject
{
    /// <summary>
    /// Keys for GetColor. The crate members (EmptyCrate to RaceCrate) have no case there, so
    /// passing them throws ArgumentException. The groups in the comments only sort the values.
    /// Unity serializes an enum as its integer, so inserting a member in the middle shifts what
    /// saved fields, such as PaletteTinter's itemType, point to.
    /// </summary>
    public enum EItemType
    {
        //Game Resources
        SoftTyres,
        HardTyres,
        WetTyres,
        CommonCard,
        RareCard,
        EpicCard,
        PlayerTeam,
        RivalTeam,
        LowRating,
        MedRating,
        HighRating,
        GainResourceColor,
        LoseResourceColor,

        //Crate Types
        EmptyCrate,
        FreeCrate,
        StandardCrate,
        GoldCrate,
        EpicCrate,
        RaceCrate,

        //Store Items
        SoftCurrency,
        PremiumCurrency,

        //Leaderboard
        SafetyCar,
        CompareDeltaPositive,
        CompareDeltaNegative,
        StarterCard,

        //Boosts
        RaceWeekendRoundQualifying,
        RaceWeekendRoundOpening,
        RaceWeekendRoundAllOut,
        Boost,
    }

    [Header("Tyres")]
    public Color SoftTyres;
    public Color HardTyres;
    public Color WetTyres;
    public Sprite SoftTyresSprite;
    public Sprite HardTyresSprite;
    public Sprite WetTyresSprite;
    
    [Header("Teams")]
    public TeamBranding SafetyCarBranding;
    /// <summary>
    /// Searched in order by Team. The last entry is also the fallback for any team that is not
    /// found, so the array must not be empty.
    /// </summary>
    public TeamBranding[] TeamBrandings;
    
    [Header("Drivers")]
    public Material[] DriverHelmetMaterials;
    
    [Header("0. Starter Cards Design")]
    public Color StarterCard;
    public Sprite StarterCardImage;
    public Sprite StarterCardHUDImage;
    public Sprite StarterCardPopupHeader;
    
    [Header("1. Common Cards Design")]
    public Color CommonCard;
    public Sprite CommonCardImage;
    public Sprite CommonCardHUDImage;
    public Sprite CommonCardPopupHeader;

    [Header("2. Rare Cards Design")]
    public Color RareCard;
    public Sprite RareCardImage;
    public Sprite RareCardHUDImage;
    public Sprite RareCardPopupHeader;
    
    [Header("3. Epic Cards Design")]
    public Color EpicCard;
    public Sprite EpicCardImage;
    public Sprite EpicCardHUDImage;
    public Sprite EpicCardPopupHeader;
    
    [Header("Components")]
    public Sprite[] FrontWingImages;
    public Sprite[] RearWingImages;
    public Sprite[] SuspensionImages;
    public Sprite[] BrakesImages;
    public Sprite[] EngineImages;
    public Sprite[] GearboxImages;
    
    [Header("Track Rating")]
    public Color LowRating;
    public Color MedRating;
    public Color HighRating;

	[Header("Winnings")]
	public Color GainResourceColor;
	public Color LoseResourceColor;
	
	[Header("Crates")]
	public CrateSettings EmptyCrateSettings;
	public CrateSettings FreeCrateSettings;
	public CrateSettings RaceCrateSettings;
	public CrateSettings StandardCrateSettings;
	public CrateSettings GoldCrateSettings;
    public CrateSettings EpicCrateSettings;
    public CrateSettings LegendaryCrateSettings;
	public CrateSettings FTUECrateSettings;

	[Header("Weather")]
	public Sprite IconSunny;
	public Color ColorSunny;
	public Sprite IconPartlyCloudy;
	public Color ColorPartlyCloudy;
	public Sprite IconCloudy;
	public Color ColorCloudy;
	public Sprite IconLightRain;
	public Color ColorLightRain;
	public Sprite IconHeavyRain;
	public Color ColorHeavyRain;	
	
	[Header("Currencies")]
	public Color SoftCurrency;
	public Color PremiumCurrency;
	public Sprite SoftCurrencyImage;
	public Sprite PremiumCurrencyImage;
	
    [Header("Boosts")]
    public Color ColourBoosts;
    public Sprite BoostEffectOvertake;
    public Sprite BoostEffectBlock;
    public Sprite BoostEffectGrip;
    public Sprite BoostEffectSpeed;
    public Sprite BoostEffectCorners;
    public Sprite BoostEffectWetness;
    public Sprite BoostEffectTyreUse;
    public Sprite BoostEffectFuelUse;

    [Header("Race Weekend")]
    public Color RaceWeekendRoundQualifying;
	public Color RaceWeekendRoundOpening;
	public Color RaceWeekendRoundAllOut;

	[Header("Divisions")]
	public Sprite[] DivisionSprites;

    [Header("Cards")]
    public Color CardUpgradeReady;
    public Color CardUpgradeReadyText;
    public Color CardUpgradeNotReady;
    public Color CardUpgradeNotReadyText;

    [Header("General UI")]
    public Color CompareDeltaPositive;
    public Color CompareDeltaNegative;
    public Color CompareDeltaSame;
    public Color UpgradeCardComparison;

	[Header("Components")]
	public OfferBackground[] SpecialOfferBackgrounds; // Specific backgrounds for specific offers

    /// <summary>
    /// Tier n shows at index n - 1. The five-slot default lasts only until the Inspector's
    /// serialized array replaces it, and GetBoostTier clamps against whatever length the array ends
    /// up with.
    /// </summary>
    public Sprite[] BoostTiers = new Sprite[5];

	/// <summary>
	/// Maps an item type to its colour field. The team entries go through GetTeamBranding, with
	/// PlayerTeam fixed to the Rookie team and RivalTeam to Ravenhill. A type without a case, such
	/// as a crate type, throws ArgumentException instead of returning a default, so callers like
	/// PaletteTinter must only hold types listed here.
	/// </summary>
	public Color GetColor(EItemType item)
	{
		switch (item)
		{
			case EItemType.SoftTyres: 				return SoftTyres;
            case EItemType.HardTyres: 				return HardTyres;
            case EItemType.WetTyres: 				return WetTyres;
            case EItemType.StarterCard:             return StarterCard;
            case EItemType.CommonCard: 				return CommonCard;
            case EItemType.RareCard: 				return RareCard;
            case EItemType.EpicCard: 				return EpicCard;
			case EItemType.PlayerTeam:
				TeamBranding playerBranding = GetTeamBranding(QuaroLia.Team.Rookie);
				return playerBranding.Color;
			case EItemType.RivalTeam:
				TeamBranding rivalBranding = GetTeamBranding(QuaroLia.Team.Ravenhill);
				return rivalBranding.Color;
			case EItemType.LowRating: 				return LowRating;
			case EItemType.MedRating: 				return MedRating;
			case EItemType.HighRating: 				return HighRating;
			case EItemType.GainResourceColor:       return GainResourceColor;
			case EItemType.LoseResourceColor:       return LoseResourceColor;
			case EItemType.SoftCurrency:            return SoftCurrency;
			case EItemType.PremiumCurrency:         return PremiumCurrency;
			case EItemType.SafetyCar:               return SafetyCarBranding.Color;
			case EItemType.CompareDeltaPositive: 	return CompareDeltaPositive;
			case EItemType.CompareDeltaNegative: 	return CompareDeltaNegative;
			case EItemType.RaceWeekendRoundQualifying:   return RaceWeekendRoundQualifying;
			case EItemType.RaceWeekendRoundOpening:      return RaceWeekendRoundOpening;
			case EItemType.RaceWeekendRoundAllOut:       return RaceWeekendRoundAllOut;
			
			case EItemType.Boost:             return ColourBoosts;
            default:
                throw new ArgumentException($"Provided item type [{item}] doesn't have a colour!");
        }
    }
    
    /// <summary>
    /// Unlike TyreSprite and TyreType, an unlisted tyre type does not throw here. It logs an error
    /// and returns magenta, so the UI still shows a visible colour.
    /// </summary>
    public Color TyreColor(QuaroLia.ETyreType tyre)
    {
        switch (tyre)
        {
            case QuaroLia.ETyreType.Soft: return SoftTyres;
            case QuaroLia.ETyreType.Hard: return HardTyres;
            case QuaroLia.ETyreType.Wet: return WetTyres;
        }
        
        Debug.LogError("Tyre type not set");
        return Color.magenta;
    }

    public Sprite TyreSprite(QuaroLia.ETyreType tyre)
    {
        switch (tyre)
        {
            case QuaroLia.ETyreType.Soft: return SoftTyresSprite;
            case QuaroLia.ETyreType.Hard: return HardTyresSprite;
            case QuaroLia.ETyreType.Wet: return WetTyresSprite;
        }

        throw new ArgumentOutOfRangeException(nameof(tyre), tyre, null);
    }

	/// <summary>
	/// Converts a tyre to its EItemType key, so the colour can be fetched through GetColor or
	/// stored on a tinter.
	/// </summary>
	public EItemType TyreType(QuaroLia.ETyreType tyre)
	{
		switch (tyre)
		{
			case QuaroLia.ETyreType.Soft: return EItemType.SoftTyres;
			case QuaroLia.ETyreType.Hard: return EItemType.HardTyres;
			case QuaroLia.ETyreType.Wet: return EItemType.WetTyres;
		}

		throw new ArgumentOutOfRangeException(nameof(tyre), tyre, null);
	}
	
    /// <summary>
    /// Reads the team from the car and takes the colour from that team's branding, with the same
    /// fallback as GetTeamBranding.
    /// </summary>
    public Color TeamColor(ClientCar car)
    {
        return GetTeamBranding(car.Team).Color;
    }
    
    public Color TeamColor(QuaroLia.Team team)
    {
        return GetTeamBranding(team).Color;
    }
    
    public Material TeamMaterial(ClientCar car)
    {
        return GetTeamBranding(car.Team).Material;
    }
    
    public Material TeamMaterial(QuaroLia.Team team)
    {
        return GetTeamBranding(team).Material;
    }

    public Material Helmet1Material(ClientCar car)
	{
		return GetTeamBranding(car.Team).Helmet1Material;
    }
    
    public Material Helmet2Material(ClientCar car)
	{
		return GetTeamBranding(car.Team).Helmet2Material;
	}

	/// <summary>
	/// A driverIndex of 0 selects the first helmet. Any other value, including 2 or a negative
	/// number, selects the second.
	/// </summary>
	public Material GetTeamHelmetMaterial(QuaroLia.Team team, int driverIndex)
	{
        return driverIndex == 0 ? GetTeamBranding(team).Helmet1Material : GetTeamBranding(team).Helmet2Material;
	}

    /// <summary>
    /// Scans every material and keeps the last one whose name ends with the code, ignoring case, so
    /// for the code ABC a material named Helmet_abc matches. Returns null when no name matches.
    /// </summary>
    public Material GetDriverHelmetMaterial(string driverName3Letter)
    {
        Material helmetMaterial = null;
        for(int i = 0; i < DriverHelmetMaterials.Length; i++)
        {
            if(DriverHelmetMaterials[i].name.EndsWith(driverName3Letter, StringComparison.OrdinalIgnoreCase))
            {
                helmetMaterial = DriverHelmetMaterials[i];
            }
        }

        return helmetMaterial;
    }

	public Sprite TeamIcon(QuaroLia.Team team)
	{
		return GetTeamBranding(team).Icon;
	}

	/// <summary>
	/// SafetyCar is checked first because its branding is not in TeamBrandings. Otherwise the first
	/// entry with a matching Team wins. A team with no entry gets the last array entry without any
	/// error, and an empty array makes that fallback throw IndexOutOfRangeException.
	/// </summary>
	private TeamBranding GetTeamBranding(QuaroLia.Team team)
	{
		if (team == QuaroLia.Team.SafetyCar)
		{
			return SafetyCarBranding;
		}

        for (int i = 0; i < TeamBrandings.Length; i++)
        {
            if (TeamBrandings[i].Team == team)
            {
                return TeamBrandings[i];
            }
        }
        
        return TeamBrandings[TeamBrandings.Length - 1];
    }

	/// <summary>
	/// Throws for any rarity outside the four listed. PaletteTinter.RarityToRarityItemType differs
	/// and falls back to the starter type.
	/// </summary>
	public Color CardRarity(Rarity rarity)
	{
		switch (rarity)
		{
			case Rarity.Starter: return StarterCard;
            case Rarity.Common: return CommonCard;
            case Rarity.Rare: return RareCard;
            case Rarity.Epic: return EpicCard;
        }

        throw new ArgumentOutOfRangeException(nameof(rarity), rarity, null);
    }

    /// <summary>
    /// isStarter overrides rarity: when it is true, an Epic rarity still gets the starter image.
    /// The HUD and popup header variants below follow the same rule.
    /// </summary>
    public Sprite CardRarityImage(Rarity rarity, bool isStarter = false)
    {
	    if (isStarter)
	    {
		    return StarterCardImage;
	    }
	    
        switch (rarity)
        {
	        case Rarity.Starter: return StarterCardImage;
            case Rarity.Common: return CommonCardImage;
            case Rarity.Rare: return RareCardImage;
            case Rarity.Epic: return EpicCardImage;
        }

        throw new ArgumentOutOfRangeException(nameof(Rarity), rarity, null);
    }

    public Sprite CardRarityHUDImage(Rarity rarity, bool isStarter = false)
    {
	    if (isStarter)
	    {
		    return StarterCardHUDImage;
	    }
	    
        switch (rarity)
        {
	        case Rarity.Starter: return StarterCardHUDImage;
            case Rarity.Common: return CommonCardHUDImage;
            case Rarity.Rare: return RareCardHUDImage;
            case Rarity.Epic: return EpicCardHUDImage;
        }

        throw new ArgumentOutOfRangeException(nameof(Rarity), rarity, null);
    }

    public Sprite CardRarityHeaderImage(Rarity rarity, bool isStarter = false)
    {
	    if (isStarter)
	    {
		    return StarterCardPopupHeader;
	    }
	    
        switch (rarity)
        {
	        case Rarity.Starter: return StarterCardPopupHeader;
            case Rarity.Common: return CommonCardPopupHeader;
            case Rarity.Rare: return RareCardPopupHeader;
            case Rarity.Epic: return EpicCardPopupHeader;
        }

        throw new ArgumentOutOfRangeException(nameof(Rarity), rarity, null);
    }

	/// <summary>
	/// Returns the display name localised through Game.Localise. Any other rarity throws
	/// ArgumentException.
	/// </summary>
	public string GetRarityName(Rarity rarity)
	{
		switch (rarity)
		{
			case Rarity.Starter: return Game.Localise(LocalisationKeys.CARD_RARITY_STARTER);
			case Rarity.Common: return Game.Localise(LocalisationKeys.CARD_RARITY_COMMON);
			case Rarity.Rare: return Game.Localise(LocalisationKeys.CARD_RARITY_RARE);
			case Rarity.Epic: return Game.Localise(LocalisationKeys.CARD_RARITY_EPIC);
		}
		
		throw new ArgumentException($"No name set up for rarity: {rarity}");
	}

    /// <summary>
    /// Forwards the card's part type and series to the overload below.
    /// </summary>
    public Sprite ComponentImage(ComponentCard component)
    {
	    return ComponentImage(component.ComponentType, component.Series);
    }
    
    /// <summary>
    /// Picks the array for the part type and indexes it by series with no clamping. A series of 3
    /// therefore needs at least four sprites in that array, or an IndexOutOfRangeException follows.
    /// A part type not listed throws ArgumentOutOfRangeException.
    /// </summary>
    public Sprite ComponentImage(ComponentCard.CarpartType componentType, int series)
    {
	    if (componentType == ComponentCard.CarpartType.FrontWing)
	    {
		    return FrontWingImages[series];
	    }

	    if (componentType == ComponentCard.CarpartType.RearWing)
	    {
		    return RearWingImages[series];
	    }

	    if (componentType == ComponentCard.CarpartType.Suspension)
	    {
		    return SuspensionImages[series];
	    }

	    if (componentType == ComponentCard.CarpartType.Brakes)
	    {
		    return BrakesImages[series];
	    }

	    if (componentType == ComponentCard.CarpartType.Engine)
	    {
		    return EngineImages[series];
	    }

	    if (componentType == ComponentCard.CarpartType.Gearbox)
	    {
		    return GearboxImages[series];
	    }

	    throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// The same three colours can also be reached through GetColor with LowRating, MedRating and
    /// HighRating. Unlisted ratings throw.
    /// </summary>
    public Color Rating(F1TrackData.Rating rating)
    {
        switch (rating)
        {
            case F1TrackData.Rating.Low: return LowRating;
            case F1TrackData.Rating.Medium: return MedRating;
            case F1TrackData.Rating.High: return HighRating;
        }

        throw new ArgumentOutOfRangeException(nameof(rating), rating, null);
    }

	/// <summary>
	/// Crate.Type.None maps to the empty crate settings. Unlisted types throw. CrateIconClosed
	/// below uses the same mapping.
	/// </summary>
	public Sprite CrateIconOpen(Crate.Type crateType)
	{
		switch (crateType)
		{
			case Crate.Type.None: return EmptyCrateSettings.IconOpen;
			case Crate.Type.Free: return FreeCrateSettings.IconOpen;
			case Crate.Type.Race: return RaceCrateSettings.IconOpen;
			case Crate.Type.Standard: return StandardCrateSettings.IconOpen;
			case Crate.Type.Gold: return GoldCrateSettings.IconOpen;
			case Crate.Type.Epic: return EpicCrateSettings.IconOpen;
			case Crate.Type.Legendary: return LegendaryCrateSettings.IconOpen;
			case Crate.Type.FTUE: return FTUECrateSettings.IconOpen;
		}

		throw new ArgumentOutOfRangeException(nameof(crateType), crateType, null);
	}

	public Sprite CrateIconClosed(Crate.Type crateType)
	{
		switch (crateType)
		{
			case Crate.Type.None: return EmptyCrateSettings.IconClosed;
			case Crate.Type.Free: return FreeCrateSettings.IconClosed;
			case Crate.Type.Race: return RaceCrateSettings.IconClosed;
			case Crate.Type.Standard: return StandardCrateSettings.IconClosed;
			case Crate.Type.Gold: return GoldCrateSettings.IconClosed;
			case Crate.Type.Epic: return EpicCrateSettings.IconClosed;
			case Crate.Type.Legendary: return LegendaryCrateSettings.IconClosed;
			case Crate.Type.FTUE: return FTUECrateSettings.IconClosed;
		}

		throw new ArgumentOutOfRangeException(nameof(crateType), crateType, null);
	}

	/// <summary>
	/// Overcast uses the fields named Cloudy. An unlisted weather returns null, so callers get no
	/// sprite instead of an exception.
	/// </summary>
	public Sprite WeatherIcon(WeatherType weatherType)
	{
		switch (weatherType)
		{
			case WeatherType.Sunny: return IconSunny;
			case WeatherType.PartlyCloudy:	return IconPartlyCloudy;
			case WeatherType.Overcast: return IconCloudy;
			case WeatherType.LightRain: return IconLightRain;
			case WeatherType.HeavyRain: return IconHeavyRain;
		}

		return null;
	}

	/// <summary>
	/// Same mapping as WeatherIcon, with white as the fallback colour.
	/// </summary>
	public Color WeatherColor(WeatherType weatherType)
	{
		switch (weatherType)
		{
			case WeatherType.Sunny: return ColorSunny;
			case WeatherType.PartlyCloudy:	return ColorPartlyCloudy;
			case WeatherType.Overcast: return ColorCloudy;
			case WeatherType.LightRain: return ColorLightRain;
			case WeatherType.HeavyRain: return ColorHeavyRain;
		}

		return Color.white;
	}

    /// <summary>
    /// Tiers start at 1, so tier 1 shows BoostTiers[0]. The index is clamped, so tier 0 or below
    /// shows index 0, and tier 9 with five sprites shows index 4.
    /// </summary>
    public Sprite GetBoostTier(BoostModifier modifier)
    {
        return BoostTiers[Mathf.Clamp(modifier.Tier - 1, 0, BoostTiers.Length - 1)];
    }

    /// <summary>
    /// Chooses the icon by the modifier's effect type. An unlisted type returns null.
    /// </summary>
    public Sprite GetBoostEffect(BoostModifier modifier)
    {
        switch (modifier.Type)
        {
            case BoostEffectType.Overtake: return BoostEffectOvertake;
            case BoostEffectType.Block: return BoostEffectBlock;
            case BoostEffectType.Grip: return BoostEffectGrip;
            case BoostEffectType.Speed: return BoostEffectSpeed;
            case BoostEffectType.Corners: return BoostEffectCorners;
            case BoostEffectType.Wetness: return BoostEffectWetness;
            case BoostEffectType.TyreUse:  return BoostEffectTyreUse;
            case BoostEffectType.FuelUse: return BoostEffectFuelUse;
        }
        
        return null;
    }
    
    /// <summary>
    /// All three qualifying rounds share one key. Unlisted rounds also get the qualifying key,
    /// while GetRoundColor returns clear for them, so the two methods agree only for the five
    /// listed rounds.
    /// </summary>
    public EItemType GetRoundColorItemType(ERaceWeekendRound round)
	{
		switch (round)
		{
			case ERaceWeekendRound.Qualifying1:
			case ERaceWeekendRound.Qualifying2:
			case ERaceWeekendRound.Qualifying3:
				return EItemType.RaceWeekendRoundQualifying;

			case ERaceWeekendRound.Opening:
				return EItemType.RaceWeekendRoundOpening;

			case ERaceWeekendRound.AllOut:
				return EItemType.RaceWeekendRoundAllOut;
		}

		return EItemType.RaceWeekendRoundQualifying;
	}

	public Color GetRoundColor(ERaceWeekendRound round)
	{
		switch (round)
		{
			case ERaceWeekendRound.Qualifying1:
			case ERaceWeekendRound.Qualifying2:
			case ERaceWeekendRound.Qualifying3:
				return RaceWeekendRoundQualifying;

			case ERaceWeekendRound.Opening:
				return RaceWeekendRoundOpening;

			case ERaceWeekendRound.AllOut:
				return RaceWeekendRoundAllOut;
		}

		return Color.clear;
	}

	/// <summary>
	/// Casts the division to int and clamps it into the array, so a value past the end shows the
	/// last sprite and a negative value shows the first.
	/// </summary>
	public Sprite GetDivisionIcon(Division division)
	{
		return DivisionSprites[Mathf.Clamp((int)division, 0, DivisionSprites.Length - 1)];
	}

	/// <summary>
	/// Colours how value1 compares with value2. For 5 against 3, CompareTo is positive and
	/// CompareDeltaPositive is returned; for 3 against 5 the result is CompareDeltaNegative; equal
	/// values get the caller's default. value1 must not be null, and built-in types such as int
	/// throw ArgumentException when compared with a boxed value of another type.
	/// </summary>
	public Color GetComparisonColor(IComparable value1, IComparable value2, Color defaultColour)
	{
		int comparison = value1.CompareTo(value2);

		if (comparison > 0)
			return CompareDeltaPositive;

		if (comparison < 0)
			return CompareDeltaNegative;

		return defaultColour;
	}

	/// <summary>
	/// Same comparison as the overload above, but equal values return Color.clear.
	/// </summary>
	public Color GetComparisonColor(IComparable value1, IComparable value2)
	{
		int comparison = value1.CompareTo(value2);

		if (comparison > 0)
			return CompareDeltaPositive;

		if (comparison < 0)
			return CompareDeltaNegative;

		return Color.clear;
	}

	/// <summary>
	/// Returns the sprite of the first offer whose ReadableName equals name exactly and
	/// case-sensitively. Otherwise it falls back to the first entry's sprite, so the array must
	/// hold at least one entry.
	/// </summary>
	public Sprite GetOfferBackgroundByName(string name)
	{
		for (int i = 0; i < SpecialOfferBackgrounds.Length; i++)
		{
			if (SpecialOfferBackgrounds[i].ReadableName == name)
			{
				return SpecialOfferBackgrounds[i].BackgroundSprite;
			}
		}

		return SpecialOfferBackgrounds[0].BackgroundSprite;
	}

	/// <summary>
	/// Inspector entry for one team. Team is the key GetTeamBranding matches on, and the other
	/// fields are what the team lookups return.
	/// </summary>
	[Serializable]
	public struct TeamBranding
	{
		public QuaroLia.Team Team;
		public Color Color;
		public Sprite Icon;
		
		//Car branding
		public Material Material;
		public Material Helmet1Material;
		public Material Helmet2Material;
	}
	
	[Serializable]
	public struct CrateSettings
	{
		public Sprite IconClosed;
		public Sprite IconOpen;
	}

	/// <summary>
	/// ReadableName is the key that GetOfferBackgroundByName compares against.
	/// </summary>
	[Serializable]
	public struct OfferBackground
	{
		public string ReadableName;
		public Sprite BackgroundSprite;
	}
}
