/*
 * An empty marker interface that declares no members, so implementing it only tags a class.
 */
namespace Zalnovia.Core.UDP
{
    public interface IFrontendSessionMessageHandler
    {
    }
}
