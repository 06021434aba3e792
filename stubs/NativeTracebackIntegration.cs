// Stand-in for Soomla Traceback's NativeTracebackIntegration (the SDK is not here): the base that
// describes one native integration to the Traceback plugin, with the members its subclasses override.
namespace Soomla.Traceback
{
    public abstract class NativeTracebackIntegration
    {
        public abstract string GetIntegrationName();
        public abstract string GetIntegrationDisplayName();
        public abstract string GetIntegrationVersion();
        public abstract string[] GetDependencies();
        public abstract string GetiOSClassName();
        public abstract string GetAndroidClassName();
    }
}
