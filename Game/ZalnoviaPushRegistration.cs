/*
 * Hands itself to the nested Platform class on Awake and, when m_autoRegister is set, asks
 * Platform to register at once. The private OnDevice* callbacks log the outcome, keep or clear the
 * stored token and raise the matching public event. A successful registration also passes the
 * token to ZalnoviaSupport for Helpshift. Platform holds the manager in a static field, so the
 * instance whose Awake ran last is the one it keeps.
 */
using System;

using UnityEngine;

/// <summary>
/// Gets a device token from Platform and passes it to ZalnoviaSupport for Helpshift push.
/// </summary>
public class ZalnoviaPushRegistration
: ZalnoviaSingleton<ZalnoviaPushRegistration>
{
	/// <summary>
	/// When false, nothing registers until a caller invokes RegisterDevice.
	/// </summary>
	public bool   m_autoRegister = true;
	public string m_gcmSenderId;

	// generated events
	public event System.Action<string>              DeviceRegistrationSucceeded;
	public event System.Action						DeviceRegistrationFailed;
	public event System.Action						DeviceUnregistrationSucceeded;
	public event System.Action						DeviceUnregistrationFailed;

	/// <summary>
	/// Null until a registration succeeds, and set back to null on failure; unregistering leaves it
	/// as it is.
	/// </summary>
	private string m_deviceToken = null;

	// Use this for initialization
	void Awake ()
	{
		// Platform gets this instance before any Register call below.
		Platform.Init(this);

		if (m_autoRegister) {
			RegisterDevice();
		}

	}

	private void RegisterForSupportNotifications()
	{
		ZalnoviaSupport.Get.RegisterDeviceToken( m_deviceToken );
	}

	// public methods
	public void RegisterDevice()
	{
		Platform.Register();
	}

	public void UnregisterDevice()
	{
		Platform.Unregister();
	}

	// plugin method callbacks
	private void OnDeviceRegistered(string deviceToken, byte[] deviceTokenBytes)
	{
		ZalnoviaCore.Log ( "ZalnoviaPushRegistration: Device registered token=" + deviceToken );
		m_deviceToken = deviceToken;

		// A C# event with no subscribers is null, so it is checked before raising.
		if (DeviceRegistrationSucceeded != null)
			DeviceRegistrationSucceeded( deviceToken );

		// ZalnoviaSupport registers the token with Helpshift and logs the user in, but only when
		// its push flag is on.
		RegisterForSupportNotifications ();
	}

	private void OnDeviceRegistrationFail()
	{
		ZalnoviaCore.Log ( "ZalnoviaPushRegistration: Device registration fail" );
		m_deviceToken = null;

		if (DeviceRegistrationFailed != null)
			DeviceRegistrationFailed();
	}

	private void OnDeviceUnregistered()
	{
		ZalnoviaCore.Log ("ZalnoviaPushRegistration: Device unregistered");

		if (DeviceUnregistrationSucceeded != null)
			DeviceUnregistrationSucceeded();
	}

	private void OnDeviceUnregistrationFail()
	{
		ZalnoviaCore.Log ("ZalnoviaPushRegistration: Device unregistration fail");

		if (DeviceUnregistrationFailed != null)
			DeviceUnregistrationFailed();
	}

	// platform specific class
	private class Platform
	{
		/// <summary>
		/// Static, so it is shared by every manager; each Init call overwrites it.
		/// </summary>
		public static ZalnoviaPushRegistration ms_mgr;

		public static void Init(ZalnoviaPushRegistration mgr)
		{
			ms_mgr = mgr;
		}

		public static void Register()
		{
			// Register finishes synchronously by calling OnRegistered with a constant id.
			OnRegistered ("abcdefghijklmnopqrstuvwxyz");
		}

		public static void Unregister()
		{

			// Unregister likewise finishes synchronously through OnUnregistered.
			OnUnregistered();
		}

		private static void OnRegistered(string registrationId)
		{
		}

		private static void OnRegisterFailed(string err)
		{
		}

		private static void OnUnregistered()
		{
		}

		private static void OnUnregisterFailed(string err)
		{
		}
	}
}
