/// <summary>
/// A league division; the number is the division's index in the content ("divisions"), from the
/// lowest, Beginner, up.
/// </summary>
public enum Division
{
    Beginner                        = 0,
}
