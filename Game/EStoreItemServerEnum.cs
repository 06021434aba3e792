/// <summary>
/// Type of a store entry, as the server sends it ("type").
/// </summary>
public enum EStoreItemServerEnum
{
    SoftCurrency                    = 0,
    HardCurrency                    = 1,
    Boost                           = 2,
    Driver                          = 3,
    CarPart                         = 4,
    Crate                           = 5,
    Offer                           = 6,
}
