/*
 * Filters for a trackable query; All is 0 and thus the default.
 */
namespace GoogleARCore
{
    public enum TrackableQueryFilter
    {
        All                             = 0,
        New                             = 1,
        Updated                         = 2,
    }
}
