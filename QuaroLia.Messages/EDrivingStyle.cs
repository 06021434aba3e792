namespace QuaroLia
{
    /// <summary>
    /// Sent in two bits of CarTickFast, so every value is 0 to 3.
    /// </summary>
    public enum EDrivingStyle
    {
        Eco = 0,
        Medium = 1,
        Push = 2,
        Incident = 3,

        Conservative = Eco,
        Normal = Medium,
        Aggressive = Push,
        Minimum = Eco,
        Maximum = Push,
        Lean = Eco,
        Rich = Push,
        DRIVING_STYLE_LOW = Eco,
        DRIVING_STYLE_NORMAL = Medium,
        DRIVING_STYLE_HIGH = Push,
        balanced = Medium,
        overtaking = Push,
        Rough = Push,
        Attacking = Push,
    }
}
