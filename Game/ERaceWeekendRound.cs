/// <summary>
/// Rounds of a race weekend: three qualifying rounds, then the opening round and the all-out round.
/// </summary>
public enum ERaceWeekendRound
{
    None                            = 0,
    Qualifying1                     = 1,
    Qualifying2                     = 2,
    Qualifying3                     = 3,
    Opening                         = 4,
    AllOut                          = 5,
}
