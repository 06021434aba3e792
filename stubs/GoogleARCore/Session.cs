// Stand-in for the Google ARCore SDK's device classes (GoogleARCore: Session, Frame, TrackableHit,
// ARCoreSession, SessionStatus, DetectedPlane, ApkAvailabilityStatus, AsyncTask, AndroidPermissionsManager and its
// result; GoogleARCore.CrossPlatform.XPAnchor; GoogleARCoreInternal.NativeSession). The AR device is
// not here: AR is not supported, no plane is ever detected, and permission requests answer refused.
// The SDK's enums stay in Game/GoogleARCore*.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleARCore
{
    public enum SessionStatus
    {
        None,
    }

    public enum ApkAvailabilityStatus
    {
        UnsupportedDeviceNotCapable,
    }

    public class ARCoreSession : MonoBehaviour
    {
    }

    public class DetectedPlane
    {
        public TrackingState TrackingState { get; private set; }
    }

    public static class Session
    {
        /// <summary>
        /// Leaves the list empty: nothing is tracked.
        /// </summary>
        public static void GetTrackables<T>(List<T> trackables)
        {
            trackables.Clear();
        }
    }

    public struct TrackableHit
    {
        public Vector3 Position { get; private set; }
    }

    public static class Frame
    {
        /// <summary>
        /// Nothing is tracked, so a ray from the screen hits nothing.
        /// </summary>
        public static bool Raycast(float x, float y, TrackableHitFlags filter, out TrackableHit hit)
        {
            hit = default(TrackableHit);
            return false;
        }
    }

    /// <summary>
    /// Already complete when handed out: ThenAction runs its action at once with the result.
    /// </summary>
    public class AsyncTask<T>
    {
        private readonly T m_result;

        internal AsyncTask(T result)
        {
            m_result = result;
        }

        public void ThenAction(Action<T> doAfterTaskComplete)
        {
            doAfterTaskComplete(m_result);
        }
    }

    public struct AndroidPermissionsRequestResult
    {
        internal AndroidPermissionsRequestResult(bool isAllGranted)
        {
            IsAllGranted = isAllGranted;
        }

        public bool IsAllGranted { get; private set; }
    }

    public class AndroidPermissionsManager
    {
        public static AsyncTask<AndroidPermissionsRequestResult> RequestPermission(string permissionName)
        {
            return new AsyncTask<AndroidPermissionsRequestResult>(new AndroidPermissionsRequestResult(false));
        }
    }
}

namespace GoogleARCore.CrossPlatform
{
    public class XPAnchor : MonoBehaviour
    {
    }
}

namespace GoogleARCoreInternal
{
    public class NativeSession
    {
    }
}
