/*
 * NotValid is 0, so it is the default; values match ApiLightEstimateState.
 */
namespace GoogleARCore
{
    public enum LightEstimateState
    {
        NotValid                        = 0,
        Valid                           = 1,
    }
}
