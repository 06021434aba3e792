/*
 * Lists boost effect kinds with fixed integer values; zero means None, the default.
 */
using UnityEngine;

public enum BoostEffectType
{   
    None         = 0,
    Overtake     = 1,
    Block        = 2,
    Grip         = 3,
    Speed        = 4,
    Corners      = 5,
    Wetness      = 6,
    TyreUse      = 7,
    FuelUse      = 8,
}
