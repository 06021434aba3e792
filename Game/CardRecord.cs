/// <summary>
/// What the player holds of one card: the level reached and the spare copies.
/// </summary>
public class CardRecord
{
    private string m_guid;

    public CardRecord(string guid, int level, int amount)
    {
        m_guid = guid;
        Level = level;
        Amount = amount;
    }

    public string GUID => m_guid;

    /// <summary>
    /// Card level, 1 for the first; 0 while the card is not unlocked.
    /// </summary>
    public int Level { get; set; }

    /// <summary>
    /// Copies held towards the next upgrade (boosts: uses held).
    /// </summary>
    public int Amount { get; set; }
}
