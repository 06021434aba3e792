/*
 * An empty marker interface; implementing it adds no members to a class.
 */
namespace Zalnovia.Core.UDP
{
    public interface IBackendSessionMessageHandler
    {
    }
}
