/*
 * Wraps an IBackend behind a singleton. Init stores it, relays each of its events through this
 * class's events, and then lets it initialise with this object as owner. After that, every call
 * and property is passed straight to the stored backend. Reads are safe before Init and return
 * null or false, but the setters and methods dereference the backend and need Init to have run
 * first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's connection to its server: a singleton that holds the backend implementation given
/// to Init (ZalnoviaBackend_RESTAPI), runs its request loop and passes its calls and events on.
/// </summary>
public class ZalnoviaBackend : ZalnoviaSingleton<ZalnoviaBackend>
{
    public enum HostType
    {
        Dev,
        Test,
        Prod,
        Local
    }

    public enum AuthenticationError
    {
        Unknown
    }

    public enum AssociationError
    {
        Unknown,
        AlreadyAssociated,
        SameAccount,

        /// <summary>
        /// An alias with the same value as AlreadyAssociated, so parsing either name yields the
        /// same error.
        /// </summary>
        ANOTHER_USER_ALREADY_EXIST = AlreadyAssociated,
    }

    /// <summary>
    /// What the server tells of the player when a login fails.
    /// </summary>
    public class PublicPlayerData
    {
    }

    /// <summary>
    /// A backend implementation: the login flow and the request queue behind ZalnoviaBackend.
    /// </summary>
    public interface IBackend
    {
        event Action<bool, IDictionary<string, object>> LogInSuccess;
        event Action<AuthenticationError, PublicPlayerData, IDictionary<string, object>> LogInFailure;
        event Action<ZalnoviaSocial.ESocialProvider, IDictionary<string, object>> AssociateSuccess;
        event Action<ZalnoviaSocial.ESocialProvider, AssociationError> AssociateFailure;
        event Action<ZalnoviaSocial.ESocialProvider, IDictionary<string, object>, string> AssociateConflict;
        event Action<bool> ConnectionStateChanged;
        event Action UpgradeRequired;

        string Host { get; }
        string UserId { get; }
        bool IsAssociated { get; }
        bool IsConnected { get; }
        bool IsLoggedIn { get; }
        bool RestrictMaxRequestRequeue { get; set; }

        void Init(ZalnoviaBackend owner);
        void SetDefaultHeader(string header, string value);
        void SetToken(string tokenString, bool writeToken = true);
        bool CheckAssociation(ZalnoviaSocial.ESocialProvider provider);
        void LogInWithDeviceId(string deviceId = null, string displayName = null);
        void LogInWithFacebook(string accessToken, bool allowSwitch = true);
        void LogInWithPlayGameServices(string accessToken, bool allowSwitch = true);
        void AssociateFacebook(string accessToken, bool relogin);
        void AssociatePlayGameServices(string accessToken, bool relogin);
        void Execute(string name, string hash, IDictionary<string, object> data, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10);
    }

    /// <summary>
    /// Null until Init is called; each later Init call replaces it with the newest backend.
    /// </summary>
    private IBackend m_backend;

    public event Action<bool, IDictionary<string, object>> ServerLogInSuccess;
    public event Action<AuthenticationError, PublicPlayerData, IDictionary<string, object>> ServerLogInFail;
    public event Action<ZalnoviaSocial.ESocialProvider, IDictionary<string, object>> AssociateSuccess;
    public event Action<ZalnoviaSocial.ESocialProvider, AssociationError> AssociateFail;
    public event Action<ZalnoviaSocial.ESocialProvider, IDictionary<string, object>, string> AssociateConflict;
    public event Action<bool> ConnectionStateChanged;
    public event Action UpgradeRequired;

    /// <summary>
    /// Takes the backend implementation, hooks its events and starts its request loop on this
    /// object.
    /// </summary>
    public void Init<T>(T backend) where T : IBackend
    {
        m_backend = backend;
        // Each relay reads the public event at the moment the backend raises it. Handlers added to
        // this class after Init therefore still receive events, and having no handlers attached is
        // harmless.
        backend.LogInSuccess += (isNewUser, response) => ServerLogInSuccess?.Invoke(isNewUser, response);
        backend.LogInFailure += (error, player, response) => ServerLogInFail?.Invoke(error, player, response);
        backend.AssociateSuccess += (provider, response) => AssociateSuccess?.Invoke(provider, response);
        backend.AssociateFailure += (provider, error) => AssociateFail?.Invoke(provider, error);
        backend.AssociateConflict += (provider, response, token) => AssociateConflict?.Invoke(provider, response, token);
        backend.ConnectionStateChanged += connected => ConnectionStateChanged?.Invoke(connected);
        backend.UpgradeRequired += () => UpgradeRequired?.Invoke();
        // Called after the relays are hooked, so events the backend raises while it initialises
        // already reach this class's subscribers.
        backend.Init(this);
    }

    public string Host
    {
        // Returns null before Init rather than throwing.
        get { return m_backend?.Host; }
    }

    public string UserId
    {
        get { return m_backend?.UserId; }
    }

    public bool IsAssociated
    {
        // Returns false before Init, and the other bool properties follow the same rule.
        get { return m_backend != null && m_backend.IsAssociated; }
    }

    public bool IsConnected
    {
        get { return m_backend != null && m_backend.IsConnected; }
    }

    public bool IsLoggedIn
    {
        get { return m_backend != null && m_backend.IsLoggedIn; }
    }

    public bool RestrictMaxRequestRequeue
    {
        get { return m_backend != null && m_backend.RestrictMaxRequestRequeue; }
        // Unlike the getter, the setter needs Init to have run first.
        set { m_backend.RestrictMaxRequestRequeue = value; }
    }

    public void SetDefaultHeader(string header, string value)
    {
        m_backend.SetDefaultHeader(header, value);
    }

    public void SetToken(string tokenString)
    {
        // Always passes writeToken as true, the interface's default.
        m_backend.SetToken(tokenString);
    }

    public bool CheckAssociation(ZalnoviaSocial.ESocialProvider provider)
    {
        return m_backend != null && m_backend.CheckAssociation(provider);
    }

    public void LogInWithDeviceId()
    {
        // Uses the interface defaults, so no device ID or display name is passed.
        m_backend.LogInWithDeviceId();
    }

    public void LogInWithFacebook(string accessToken, bool allowSwitch)
    {
        m_backend.LogInWithFacebook(accessToken, allowSwitch);
    }

    public void LogInWithPlayGameServices(string accessToken, bool allowSwitch)
    {
        m_backend.LogInWithPlayGameServices(accessToken, allowSwitch);
    }

    public void AssociateFacebook(string accessToken, bool relogin)
    {
        m_backend.AssociateFacebook(accessToken, relogin);
    }

    public void AssociatePlayGameServices(string accessToken, bool relogin)
    {
        m_backend.AssociatePlayGameServices(accessToken, relogin);
    }

    public void Execute(string name, string hash, IDictionary<string, object> data, Action<IDictionary<string, object>> successCallback, Action<int, string> failureCallback, int maxRetries)
    {
        // Unlike IBackend.Execute, every argument here, maxRetries included, must be supplied.
        m_backend.Execute(name, hash, data, successCallback, failureCallback, maxRetries);
    }
}
