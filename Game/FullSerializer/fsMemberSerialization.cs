/*
 * Default is 2, not 0, so default(fsMemberSerialization) is OptIn.
 */
namespace FullSerializer
{
    public enum fsMemberSerialization
    {
        OptIn                           = 0,
        OptOut                          = 1,
        Default                         = 2,
    }
}
