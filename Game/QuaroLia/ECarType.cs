namespace QuaroLia
{
    /// <summary>
    /// Who drives a car: a player (the local player or the rival), the AI, or the safety car.
    /// </summary>
    public enum ECarType
    {
        Player,
        Opponent,
        SafetyCar,
    }
}
