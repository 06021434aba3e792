/*
 * Pairs a response with an anchor; a default instance reports Success.
 */
namespace GoogleARCore.CrossPlatform
{
    public struct CloudAnchorResult
    {
        public CloudServiceResponse Response;
        public XPAnchor Anchor;
    }
}
