/*
 * Names ambient clips as fixed integer constants; None is zero, the default.
 */
using UnityEngine;

public enum AmbientClipNames
{
    None = 0,
    Race_Start_Rev_Loop = 1,
    CrowdLoop = 2,
    Race_Ambient = 3, 
    Phone_Call_Loop = 4,
}
