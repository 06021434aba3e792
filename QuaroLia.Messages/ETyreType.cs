namespace QuaroLia
{
    /// <summary>
    /// The race tyres None to Inter fit the two bits CarTickFast gives each tyre field.
    /// </summary>
    public enum ETyreType
    {
        None = 0,
        Soft = 1,
        Hard = 2,
        Inter = 3,
        Medium = 4,
        Super_Soft = 5,
        Invalid = 6,

        Wet = Inter,
        none = None,
        soft = Soft,
        hard = Hard,
        wet = Inter,
    }
}
