/// <summary>
/// Part type of a car component in the data sheets. The numbers are the exported "carPartType",
/// the same as ComponentCard.CarpartType.
/// </summary>
public enum CarComponentType
{
    FrontWing                       = 0,
    RearWing                        = 1,
    Brakes                          = 2,
    Engine                          = 3,
    Suspension                      = 4,
    Gearbox                         = 5,

    // CarComponentList.Export parses the worksheet name without spaces, upper-cased.
    FRONTWING                       = FrontWing,
    REARWING                        = RearWing,
    BRAKES                          = Brakes,
    ENGINES                         = Engine,
    SUSPENSION                      = Suspension,
    GEARBOX                         = Gearbox,
}
