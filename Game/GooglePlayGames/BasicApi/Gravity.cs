/*
 * Not marked Flags, yet LEFT (3) and RIGHT (5) both contain CENTER_HORIZONTAL's bit 1.
 */
namespace GooglePlayGames.BasicApi
{
    public enum Gravity
    {
        TOP                             = 48,
        BOTTOM                          = 80,
        LEFT                            = 3,
        RIGHT                           = 5,
        CENTER_HORIZONTAL               = 1,
    }
}
