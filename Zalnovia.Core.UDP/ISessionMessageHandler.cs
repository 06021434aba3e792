/*
 * An empty marker interface with no members to implement.
 */
namespace Zalnovia.Core.UDP
{
    public interface ISessionMessageHandler
    {
    }
}
