/// <summary>
/// Rarity of a card. The numbers are the ones the server sends in the content ("rarity"); starter
/// cards are 0.
/// </summary>
public enum Rarity
{
    Starter                         = 0,
    Common                          = 1,
    Rare                            = 2,
    Epic                            = 3,
    /// <summary>
    /// Only the debug Max/Min drivers of ClientTrack are Legendary; no content card is.
    /// </summary>
    Legendary                       = 4,

    // Other spellings of the same rarities, used by files from other versions.
    commmon                         = Common,
    rare                            = Rare,
    epic                            = Epic,
    COMMON                          = Common,
    RARE                            = Rare,
    EPIC                            = Epic,
    /// <summary>
    /// The one-star rarity, the default of store items that are not cards.
    /// </summary>
    One                             = Common,
}
