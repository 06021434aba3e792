/*
 * Contract for managing an AR session's lifecycle: an EarlyUpdate event, read-only session status
 * and objects, asynchronous APK availability and installation checks, and calls to create, enable,
 * disable and reset the session.
 */
namespace GoogleARCoreInternal
{
    internal interface ILifecycleManager
    {
        event System.Action EarlyUpdate;

        GoogleARCore.SessionStatus SessionStatus { get; }

        GoogleARCore.ARCoreSession SessionComponent { get; }

        NativeSession NativeSession { get; }

        GoogleARCore.AsyncTask<GoogleARCore.ApkAvailabilityStatus> CheckApkAvailability();

        GoogleARCore.AsyncTask<GoogleARCore.ApkInstallationStatus> RequestApkInstallation(bool userRequested);

        void CreateSession(GoogleARCore.ARCoreSession session);

        void EnableSession();

        void DisableSession();

        void ResetSession();
    }
}
