// Stand-in for the HDNA analytics SDK (namespace HDNA.Analytics): SessionState.cs imports it but
// uses nothing from it, so the namespace is only declared; nothing is sent anywhere.
namespace HDNA.Analytics
{
}
