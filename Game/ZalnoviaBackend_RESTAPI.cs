using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using ExtensionMethods;
using P31.Utility;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// REST API Backend
/// </summary>
public class ZalnoviaBackend_RESTAPI : ZalnoviaBackend.IBackend
{

    /// <summary>
    /// Name of the Prefs file that holds the stored tokens; DeleteTokens also uses it to build the
    /// file path.
    /// </summary>
    public const string PrefsName = "backend";
    /// <summary>
    /// {0} is filled with the host type name, so each host type keeps its own token; for example
    /// the Prod host reads and writes RESTAPITokenProd.
    /// </summary>
    public const string PrefsTokenKey = "RESTAPIToken{0}";
    public const string PrefsTokenTypeKey = "RESTAPITokenType{0}";
    /// <summary>
    /// The single-key legacy names are read only during migration, from ZalnoviaPlayerPrefs, and
    /// only for the Prod host type.
    /// </summary>
    public const string PrefsLegacyTokenKey = "RESTAPIToken";
    public const string PrefsLegacyTokenTypeKey = "RESTAPITokenType";
    /// <summary>
    /// A stored value equal to this text is treated like an empty string, so it counts as no token
    /// when reading or migrating.
    /// </summary>
    public const string EmptyKeychainString = "Empty";
    /// <summary>
    /// Response-header key checked for gzip before the body is decoded; it is matched exactly as
    /// written here.
    /// </summary>
    public const string ContentEncodingKey = "CONTENT-ENCODING";

    /// <summary>
    /// Seconds the coroutine waits for a WWW to finish before abandoning it. The wait is measured
    /// with unscaled delta time, so a paused time scale does not stretch it. An abandoned request
    /// ends with status 0 and takes the unreachable path.
    /// </summary>
    public const float Timeout = 31f; //we should never see do not respond.

    /// <summary>
    /// A 403 is final: the failure callback runs and the request is never requeued, whatever
    /// AllowRequestRequeue says.
    /// </summary>
    public const int ERROR_CODE_BANNED = 403;
    
    //REST API
    private ZalnoviaBackend m_owner = null;
    /// <summary>
    /// Current sign-in step. ProcessRequests reads it on every pass to decide which login-flow
    /// request to queue, and it decides whether an Authorization header is sent.
    /// </summary>
    private RESTAPIConnectionState state;
    /// <summary>
    /// Reachability as sampled on the latest coroutine pass; IsConnected returns it.
    /// </summary>
    private bool connected = false;
    /// <summary>
    /// When false, the 0, 408, 429, 504 and 5xx cases call the failure callback instead of putting
    /// the request back at the front of the queue.
    /// </summary>
    private bool allowRequestRequeue = true;
    /// <summary>
    /// Last reachability value that was reported, so ConnectionStateChanged fires only when
    /// reachability flips.
    /// </summary>
    private bool previouslyConnected = false;
    /// <summary>
    /// Seconds of unbroken reachability. No request is sent until it reaches 5, and going offline
    /// resets it to 0.
    /// </summary>
    private float timeConnected = 0f;
    
    // set default headers for the restapi
    private Dictionary<string, string> m_defaultHeaders = new Dictionary<string, string>();
    
    /// <summary>
    /// Seconds to sleep after each processed request, indexed by backOffStrategyIndex. Index 0 (0.2
    /// s) is normal pacing, and each backoff moves one step up to at most 30 s. Example: two 429
    /// replies in a row move the index 0→1→2, so the sleeps are 1 s and then 2 s.
    /// </summary>
    private float[] backoffStrategy = new float[] { 0.2f, 1f, 2f, 3f, 5f, 10, 30 };
    private ZalnoviaBackend.HostType hostType;
    private string hostPath;
    /// <summary>
    /// Raw token string that is sent as the Bearer credential on every request outside the Factory
    /// state.
    /// </summary>
    private string token;
    private string tokenBody;
    /// <summary>
    /// Kind of token currently held. It is set when a login-flow step succeeds, and UserId and
    /// WriteToken read it.
    /// </summary>
    private RESTAPIConnectionState tokenType;
    /// <summary>
    /// Claims decoded from the middle part of the current token; UserId, DeviceId and the
    /// association checks read from here.
    /// </summary>
    private IDictionary<string, object> tokenProperties;
    /// <summary>
    /// Opened by ReadToken during construction; WriteToken and migration write into it.
    /// </summary>
    private Prefs tokenPrefs;
    /// <summary>
    /// The request in flight, or null when idle. Status handling, requeueing and the offline cache
    /// bookkeeping all act on this field.
    /// </summary>
    private RESTAPIRequest activeRequest;
    /// <summary>
    /// Most recent login-flow request. While it still sits in the queue, the state machine does not
    /// queue the same step again.
    /// </summary>
    private RESTAPIRequest pendingLoginFlowRequest;
    /// <summary>
    /// Normal requests join at the back. Login-flow requests and retries go to the front with
    /// AddFirst so they run before newer work.
    /// </summary>
    private LinkedList<RESTAPIRequest> requests;
    /// <summary>
    /// When true, every request is limited to m_overrideRetryAttempts instead of its own MaxRetries
    /// + 1.
    /// </summary>
    private bool restrictMaxRequestRequeue = false;
    private int m_overrideRetryAttempts = 3;
    /// <summary>
    /// Set by a 426 reply. While true, the Register and Login steps are not queued. A LogIn call or
    /// a relogin after association clears it.
    /// </summary>
    private bool upgradeRequired = false;
    /// <summary>
    /// True until a login endpoint succeeds. It is passed to LogInSuccess, and the constructor
    /// clears it when a stored Access token exists.
    /// </summary>
    private bool newPlayer = false;
    /// <summary>
    /// Last user id seen at Access, compared after each sign-in step to decide whether to raise
    /// UserChanged.
    /// </summary>
    private string previousUserId = null;
    /// <summary>
    /// Index into backoffStrategy. A 200 reply resets it to 0, a status 0 requeue sets it to 1, and
    /// other backoffs step it up.
    /// </summary>
    private int backOffStrategyIndex = 0;
    /// <summary>
    /// Start of the statistics window used by RPS. SessionStarted sets it together with the three
    /// counters that follow.
    /// </summary>
    private DateTime sessionStart;
    private int numRequests = 0;
    private int numSuccessfulRequests = 0;
    private int numFailedRequests = 0;
    /// <summary>
    /// Consulted by AddRequestToQueue; the first cache that claims a request controls whether it
    /// joins the live queue.
    /// </summary>
    private IList<IOfflineRequestCache> offlineRequestCaches = null;
    /// <summary>
    /// Endpoint used by both SetPlayerData overloads; the constructor fills it.
    /// </summary>
    private string saveGameEndpoint = null;

    public ZalnoviaBackend_RESTAPI(ZalnoviaBackend.HostType type, string host,
                                    IList<IOfflineRequestCache> offlineRequestCaches, string saveGameEndpoint)
    {
        // Starts with no session: Unknown state, an empty queue, empty token claims and no
        // backoff.
        this.newPlayer = true;
        this.previouslyConnected = false;
        this.timeConnected = 0f;
        //REST API
        this.state = RESTAPIConnectionState.Unknown;
        this.tokenType = RESTAPIConnectionState.Unknown;
        this.tokenProperties = new Dictionary<string, object>();
        this.requests = new LinkedList<RESTAPIRequest>();

        this.hostType = type;
        this.hostPath = host;
        this.offlineRequestCaches = offlineRequestCaches;
        if (string.IsNullOrEmpty(saveGameEndpoint))
        {
            // Default save path used when the caller passes null or an empty string.
            this.saveGameEndpoint = "api/cloudsave/save/savegame/mainsave";
        }
        else
        {
            this.saveGameEndpoint = saveGameEndpoint;
        }

        // ReadToken returns true only for a stored token whose saved type is Access. In that case
        // the object starts in Access and no registration chain runs.
        if (this.ReadToken())
        {
            this.newPlayer = false;
            // Seeding this with the stored user means that signing in again as the same user does
            // not raise UserChanged.
            this.previousUserId = this.UserId;
            this.state = RESTAPIConnectionState.Access;
        }

        // TLS 1.1 (768) and TLS 1.2 (3072) are given by value so this also builds on profiles without the named members.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | (SecurityProtocolType)768 | (SecurityProtocolType)3072;

        // Starts the RPS window and zeroes the request counters.
        this.SessionStarted();
    }

    /// <summary>
    /// Must be called before any request can be sent: it stores the owner and starts the request
    /// coroutine on it. Start dereferences m_owner, so calling it without Init fails.
    /// </summary>
    public void Init(ZalnoviaBackend owner)
    {
        m_owner = owner;
        this.Start();
    }

    #region Events

    /// <summary>
    /// Raised with the newPlayer flag and the server response after a request to a login endpoint
    /// returns a token.
    /// </summary>
    public event System.Action<bool, IDictionary<string, object>> LogInSuccess;
    public event System.Action<ZalnoviaBackend.AuthenticationError,
                                ZalnoviaBackend.PublicPlayerData,
                                IDictionary<string, object>> LogInFailure;
    /// <summary>
    /// The three association events report on api/game/associate results. A token for another user
    /// raises both AssociateFailure and AssociateConflict.
    /// </summary>
    public event System.Action<ZalnoviaSocial.ESocialProvider, IDictionary<string, object>> AssociateSuccess;
    public event System.Action<ZalnoviaSocial.ESocialProvider, ZalnoviaBackend.AssociationError> AssociateFailure;
    public event System.Action<ZalnoviaSocial.ESocialProvider, IDictionary<string, object>, string> AssociateConflict;
    /// <summary>
    /// Raised from the coroutine only when reachability flips; going online is reported only after
    /// 5 s of steady reachability.
    /// </summary>
    public event System.Action<bool> ConnectionStateChanged;
    /// <summary>
    /// Raised with the new user id when a sign-in step reaches Access for a user different from
    /// previousUserId.
    /// </summary>
    public event System.Action<string> UserChanged;
    /// <summary>
    /// Raised on a 426 reply, after upgradeRequired has been set.
    /// </summary>
    public event System.Action UpgradeRequired;
    /// <summary>
    /// Raised with the "serverTime" string from any decoded response, whatever its status code.
    /// </summary>
    public event System.Action<string> ServerTimeChanged;
    /// <summary>
    /// The three log events mirror BackendDebugLog, BackendDebugLogError and
    /// BackendDebugLogWarning, so listeners receive the same text as the core log, including hex
    /// dumps of payloads.
    /// </summary>
    public event System.Action<string> LogWritten;
    public event System.Action<string> LogErrorWritten;
    public event System.Action<string> LogWarningWritten;

    #endregion

    #region IBackend

    /// <summary>
    /// A null value removes the header. ProcessRequests applies default headers after Authorization
    /// and the nonce, so a default header with the same name overrides them on every request.
    /// </summary>
    public void SetDefaultHeader(string header, string value)
    {
        if (value == null)
        {
            m_defaultHeaders.Remove(header);
        }
        else
        {
            m_defaultHeaders[header] = value;
        }
    }

    #region login & register

    /// <summary>
    /// Login the specified deviceId and displayName.
    /// </summary>
    /// <param name="deviceId">Device identifier.</param>
    /// <param name="displayName">Display name.</param>
    public void LogInWithDeviceId(string deviceId = null, string displayName = null)
    {
        // Clearing upgradeRequired lets the Register and Login steps be queued again after a 426.
        this.upgradeRequired = false;
        // Outside Access, the state is reset to Factory and the coroutine starts the whole chain
        // on its next pass. In Access, the current token is exchanged at login_v2 through a
        // request placed at the front of the queue.
        if (this.state != RESTAPIConnectionState.Access)
        {
            this.state = RESTAPIConnectionState.Factory;
        }
        else
        {// Get a new Login token from Refresh token
            this.CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/login_v2",
                                        RESTAPIConnectionState.Access, "accessToken", this.token,
                                        new Dictionary<string, object>());
        }
    }

    /// <summary>
    /// Login the specified AccessToken.
    /// </summary>
    /// <param name="AccessToken">Access token.</param>
    /// <param name="allowSwitch">If set to <c>true</c> always login the account associated with the token. Otherwise, logs into the current account.</param>
    public void LogInWithFacebook(string accessToken, bool allowSwitch = true)
    {
        // Same flow as LogInWithDeviceId, except that in Access the login_v2 body carries the
        // provider name "facebook" and the given access token.
        this.upgradeRequired = false;
        if (this.state != RESTAPIConnectionState.Access)
        {
            this.state = RESTAPIConnectionState.Factory;
        }
        else
        {// Get a new Login token from Refresh token
            this.CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/login_v2",
                                        RESTAPIConnectionState.Access, "accessToken", this.token,
                                        this.CreateSocialLoginPayload("facebook", accessToken));
        }
    }

    /// <summary>
    /// Logins the with play game services.
    /// </summary>
    public void LogInWithPlayGameServices(string accessToken, bool allowSwitch = true)
    {
        // Same flow as the Facebook login, with "googleplay" as the provider name. Outside Access,
        // only the state changes and the Factory chain that follows carries no social payload.
        this.upgradeRequired = false;
        if (this.state != RESTAPIConnectionState.Access)
        {
            this.state = RESTAPIConnectionState.Factory;
        }
        else
        {// Get a new Login token from Refresh token
            this.CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/login_v2",
                                        RESTAPIConnectionState.Access, "accessToken", this.token,
                                        this.CreateSocialLoginPayload("googleplay", accessToken));
        }
    }

    public void AssociateFacebook(string accessToken, bool relogin)
    {
        // The association request joins the back of the queue. With relogin set, a successful
        // association for the same user is followed by a login_v2 request with the same payload.
        this.CreateAssociateRequest(ZalnoviaSocial.ESocialProvider.k_eFacebook,
                                    this.CreateSocialLoginPayload("facebook", accessToken), relogin);
    }

    public void AssociatePlayGameServices(string accessToken, bool relogin)
    {
        // Google Play counterpart of AssociateFacebook; CheckAssociation later looks for the same
        // "googleplay" name in the token's socialTypes.
        this.CreateAssociateRequest(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices,
                                    this.CreateSocialLoginPayload("googleplay", accessToken), relogin);
    }
    #endregion

    #region player data

    /// <summary>
    /// Gets the player data.
    /// </summary>
    /// <returns>The player data.</returns>
    /// <param name="successCallback">Success callback.</param>
    /// <param name="failureCallback">Failure callback.</param>
    public void GetPlayerData(Action<IDictionary<string, object>> successCallback = null,
                                    Action<int, string> failureCallback = null)
    {
        // A null body means no Content-Type header and no post data, so the request goes out
        // without a body.
        this.Execute("api/cloudsave/load/savegame/mainsave", (IDictionary<string, object>)null, successCallback, failureCallback);
    }

    /// <summary>
    /// Gets the player data.
    /// </summary>
    /// <param name="successCallback">Success callback.</param>
    /// <param name="failureCallback">Failure callback.</param>
    public void GetPlayerData(Action<string> successCallback = null, Action<int, string> failureCallback = null)
    {
        this.Execute("api/cloudsave/load/savegame/mainsave", (IDictionary<string, object>)null, (response) =>
        {
            // Only the "data" entry is passed on, as a string. If the reply lacks it, neither
            // callback runs.
            if (response.ContainsKey("data") && successCallback != null)
                successCallback(response["data"] as string);
        }, failureCallback);
    }

    /// <summary>
    /// Sets the player data.
    /// </summary>
    /// <param name="data">Data.</param>
    /// <param name="successCallback">Success callback.</param>
    /// <param name="failureCallback">Failure callback.</param>
    public void SetPlayerData(IDictionary<string, object> data, Action<IDictionary<string, object>> successCallback = null,
                                    Action<int, string> failureCallback = null)
    {
        // Both SetPlayerData overloads post to saveGameEndpoint, which is fixed when the object is
        // constructed.
        this.Execute(this.saveGameEndpoint, data, successCallback, failureCallback);
    }

    /// <summary>
    /// Sets the player data.
    /// </summary>
    /// <param name="serializedData">Serialized data.</param>
    /// <param name="successCallback">Success callback.</param>
    /// <param name="failureCallback">Failure callback.</param>
    public void SetPlayerData(string serializedData, Action<IDictionary<string, object>> successCallback = null,
                                    Action<int, string> failureCallback = null)
    {
        // The string is sent as it is, with a JSON Content-Type; an empty string leaves the
        // request without a body.
        this.Execute(this.saveGameEndpoint, serializedData, successCallback, failureCallback);
    }
    #endregion

    /// <summary>
    /// Execute the specified name, data, successCallback and failureCallback.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="data">Data.</param>
    /// <param name="successCallback">Success callback.</param>
    /// <param name="failureCallback">Failure callback.</param>
    public void Execute(string name, IDictionary<string, object> data, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10)
    {
        // Each request gets its own header dictionary, because ProcessRequests adds Authorization
        // and a nonce to it in place and retries reuse it.
        var headers = new Dictionary<string, string>();
        if (data != null)
        {
            // Content-Type is set only when there is a body. ProcessRequests reads that header
            // only for requests with a payload or raw data, so any request carrying a body must
            // have it.
            headers["Content-Type"] = "application/json";
        }
        // The data is serialised once at queue time, so later changes to the dictionary are not
        // sent. Every failure is logged before the caller's callback runs.
        var request = new RESTAPIRequest(this.hostPath + name, data != null ? MiniJSON.Encode(data) : null, headers, (response) =>
        {
            if (successCallback != null)
            {
                successCallback(response);
            }
        }, (statusCode, errorMessage) =>
        {
            Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
            if (failureCallback != null)
            {
                failureCallback(statusCode, errorMessage);
            }
        }, maxRetries);
        // An offline cache may claim the request and keep it out of the live queue.
        this.AddRequestToQueue(request);
    }

    /// <summary>
    /// Same as the dictionary overload, but a non-empty hash is also sent in the
    /// Zalnovia-Hash-Version header.
    /// </summary>
    public void Execute(string name, string hash, IDictionary<string, object> data, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10)
    {
        var headers = new Dictionary<string, string>();
        if (data != null)
        {
            headers["Content-Type"] = "application/json";
        }
        if (!string.IsNullOrEmpty(hash))
        {
            headers["Zalnovia-Hash-Version"] = hash;    
        }
        
        var request = new RESTAPIRequest(this.hostPath + name, data != null ? MiniJSON.Encode(data) : null, headers, (response) =>
        {
            if (successCallback != null)
            {
                successCallback(response);
            }
        }, (statusCode, errorMessage) =>
        {
            Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
            if (failureCallback != null)
            {
                failureCallback(statusCode, errorMessage);
            }
        }, maxRetries);
        this.AddRequestToQueue(request);
    }
    
    public void Execute(string name, IDictionary<string, object> metadata, byte[] rawdata, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10)
    {
        var headers = new Dictionary<string, string>();
        if (metadata != null)
        {
            // With metadata, the request is sent as a multipart form. The SHA-1 of the raw bytes,
            // as dash-separated hex pairs such as "0A-1B-…", is added to the caller's metadata
            // dictionary under "hash". The dictionary therefore changes in place, and Add throws
            // if it already holds that key.
            headers["Content-Type"] = "multipart/form-data";
            SHA1 mySHA1 = SHA1.Create();
            byte[] hash = mySHA1.ComputeHash(rawdata);
            string stringhash = System.BitConverter.ToString(hash);
            metadata.Add("hash", stringhash);
            BackendDebugLog(stringhash);
        }
        else
        {
            // Without metadata, the raw bytes are posted unchanged as the whole body.
            headers["Content-Type"] = "application/octet-stream";
        }
        
        // This constructor keeps metadata and raw bytes separate; ProcessRequests builds the form
        // from them when the request is sent.
        var request = new RESTAPIRequest(this.hostPath + name, metadata, rawdata, headers, (response) =>
        {
            if (successCallback != null)
            {
                successCallback(response);
            }
        }, (statusCode, errorMessage) =>
        {
            Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
            if (failureCallback != null)
            {
                failureCallback(statusCode, errorMessage);
            }
        }, maxRetries);
        this.AddRequestToQueue(request);
    }
    
    public void Execute(string name, Action<byte[]> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10)
    {
        // Sends no body and no Content-Type. The byte callback fires only when the reply is a 200
        // with an octet-stream content type.
        var request = new RESTAPIRequest(this.hostPath + name, new Dictionary<string, string>(), (response) =>
        {
            if (successCallback != null)
            {
                successCallback(response);
            }
        }, (statusCode, errorMessage) =>
        {
            Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
            if (failureCallback != null)
            {
                failureCallback(statusCode, errorMessage);
            }
        }, maxRetries);
        this.AddRequestToQueue(request);
    }
    
    /// <summary>
    /// Execute the specified name, serializedData, successCallback and failureCallback.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="serializedData">Serialized data.</param>
    /// <param name="successCallback">Success callback.</param>
    /// <param name="failureCallback">Failure callback.</param>
    public void Execute(string name, string serializedData, Action<IDictionary<string, object>> successCallback = null, Action<int, string> failureCallback = null, int maxRetries = 10)
    {
        var headers = new Dictionary<string, string>();
        // Always JSON, even when the string is empty; ProcessRequests then sends no body at all.
        headers["Content-Type"] = "application/json";
        var request = new RESTAPIRequest(this.hostPath + name, serializedData, headers, (response) =>
        {
            if (successCallback != null)
            {
                successCallback(response);
            }
        }, (statusCode, errorMessage) =>
        {
            Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
            if (failureCallback != null)
            {
                failureCallback(statusCode, errorMessage);
            }
        }, maxRetries);
        this.AddRequestToQueue(request);
    }

    /// <summary>
    /// Logs out the active user.
    /// </summary>
    public void LogOut()
    {
    }

    public string Host
    {
        get
        {
            // The host is read when a request is built, so queued requests keep the full URL they
            // were created with after the host changes.
            return this.hostPath;
        }
        set
        {
            this.hostPath = value;
        }
    }

    /// <summary>
    /// The host type
    /// </summary>
    public ZalnoviaBackend.HostType HostType
    {
        get
        {
            return this.hostType;
        }
        set
        {
            Debug.Log("ZQ SetHostType " + value);
            // Changing the host type selects which Prefs keys WriteToken uses from then on; the
            // token already in memory is not reloaded.
            this.hostType = value;
        }
    }

    /// <summary>
    /// Gets the user identifier.
    /// </summary>
    /// <value>The user identifier.</value>
    public string UserId
    {
        get
        {
            // Factory and Unknown tokens give null even if their claims hold a userId; any later
            // token type returns the claim as a string.
            if (this.tokenType != RESTAPIConnectionState.Factory && this.tokenType != RESTAPIConnectionState.Unknown && this.tokenProperties.ContainsKey("userId"))
            {
                return this.tokenProperties["userId"] as string;
            }
            return null;
        }
    }

    /// <summary>
    /// Returns true if the token contains association data.
    /// </summary>
    public bool IsAssociated
    {
        get
        {
            // True when the token's "tokenType" claim is the text "associate"; any other value or
            // a missing claim gives false.
            return this.tokenProperties != null &&
                    this.tokenProperties.ContainsKey("tokenType") &&
                    string.Equals("associate", this.tokenProperties["tokenType"] as string);
        }
    }

    /// <summary>
    /// Checks whether or not a social provider is associated.
    /// </summary>
    /// <param name="provider">Provider.</param>
    public bool CheckAssociation(ZalnoviaSocial.ESocialProvider provider)
    {
        // Needs an associate token whose "socialTypes" claim is a list. The provider names
        // compared are the same ones CreateSocialLoginPayload sends. Providers without a case here
        // always give false.
        if (this.tokenProperties != null &&
            this.tokenProperties.ContainsKey("tokenType") &&
            string.Equals("associate", this.tokenProperties["tokenType"] as string) &&
            this.tokenProperties.ContainsKey("socialTypes") &&
            this.tokenProperties["socialTypes"] is IList<object>)
        {
            switch (provider)
            {
                case ZalnoviaSocial.ESocialProvider.k_eFacebook:
                    return (this.tokenProperties["socialTypes"] as IList<object>).Contains("facebook");
                case ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices:
                    return (this.tokenProperties["socialTypes"] as IList<object>).Contains("googleplay");
            }
        }
        return false;
    }

    public string DeviceId
    {
        get
        {
            // Read from the token's claims, not from the device, so it is null until a token
            // carrying a deviceId has been parsed.
            if (this.tokenProperties != null && this.tokenProperties.ContainsKey("deviceId"))
            {
                return this.tokenProperties["deviceId"] as string;
            }
        return null;
        }
    }

    public string UserToken
    {
        get
        {
            // The raw token, which is the same value sent after "Bearer " in the Authorization
            // header.
            return this.token;
        }
    }

    // ---> Begin New Code
    /// <summary>
    /// Returns whether or not the backend is connected.  Should call this before sending any requests.
    /// </summary>
    public bool IsConnected
    {
        get
        {
            // Updated only by the coroutine, so it is false until Init has run and the first pass
            // has sampled reachability.
            return this.connected;
        }
    }

    /// <summary>
    /// Returns whether or not a user is logged in.  This is equivalent to being in the Access state.
    /// </summary>
    public bool IsLoggedIn
    {
        get
        {
            // Other states, including Refresh, count as not logged in, even though a usable token
            // may still be held.
            return this.state == RESTAPIConnectionState.Access;
        }
    }

    /// <summary>
    /// Gets the num requests.
    /// </summary>
    /// <value>The num requests.</value>
    public int NumRequests
    {
        get
        {
            // Counts every processed attempt, so each requeued retry adds one; requests dropped
            // for exceeding their retry limit are not counted.
            return this.numRequests;
        }
    }

    /// <summary>
    /// Gets the num successful requests.
    /// </summary>
    /// <value>The num successful requests.</value>
    public int NumSuccessfulRequests
    {
        get
        {
            // Status codes from 1 to 399 count as successful.
            return this.numSuccessfulRequests;
        }
    }
    /// <summary>
    /// Gets the num failed requests.
    /// </summary>
    /// <value>The num failed requests.</value>
    public int NumFailedRequests
    {
        get
        {
            // Status 0 (timeout, unreachable or an exception) and any code of 400 or above count
            // as failed.
            return this.numFailedRequests;
        }
    }

    /// <summary>
    /// Gets the R ps.
    /// </summary>
    /// <value>The R ps.</value>
    public double RPS
    {
        get
        {
            // Requests divided by seconds since SessionStarted; for example, 120 requests over 60
            // s gives 2.0.
            return (double)this.numRequests / (DateTime.UtcNow - this.sessionStart).TotalSeconds;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ZalnoviaBackend_RESTAPI"/> allow request requeue.
    /// </summary>
    /// <value><c>true</c> if allow request requeue; otherwise, <c>false</c>.</value>
    public bool AllowRequestRequeue
    {
        get
        {
            return this.allowRequestRequeue;
        }
        set
        {
            // Affects only the 0, 408, 429, 504 and 5xx handling; the expired-token refresh
            // requeue ignores it.
            this.allowRequestRequeue = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ZalnoviaBackend_RESTAPI"/> restrict max request requeue.
    /// </summary>
    /// <value><c>true</c> if restrict max request requeue; otherwise, <c>false</c>.</value>
    public bool RestrictMaxRequestRequeue
    {
        get
        {
            return this.restrictMaxRequestRequeue;
        }
        set
        {
            // Applied when a request is taken from the queue, so changing it also affects requests
            // that are already waiting.
            this.restrictMaxRequestRequeue = value;
        }
    }
    // <--- End New Code

    #endregion

    // ---> Begin New Code
    public void Start()
    {
        // Starting at 5 lets the first reachable pass skip the 5-second stability wait. Because
        // previouslyConnected is still false, that pass also raises ConnectionStateChanged(true).
        this.timeConnected = 5f;
        m_owner.StartCoroutine(this.ProcessRequests());
    }

    /// <summary>
    /// Runs for the life of the owner. Each pass samples reachability, advances the sign-in state
    /// machine, then sends at most one request and sleeps for the current backoff step.
    /// </summary>
    public IEnumerator ProcessRequests()
    {
        while (true)
        {
            // Uses Unity's reachability flag, which reports network availability only, not whether
            // the backend answers.
            this.connected = Application.internetReachability != NetworkReachability.NotReachable;

            if (!this.connected)
            {
                // The offline event fires once per transition, and the wait repeats every frame
                // until reachability returns.
                if (this.previouslyConnected)
                {
                    if (this.ConnectionStateChanged != null)
                        this.ConnectionStateChanged(this.connected);
                    this.previouslyConnected = this.connected;
                }
                // Resetting this means that after a reconnect, about 5 s of unbroken reachability
                // must pass before requests resume.
                this.timeConnected = 0f;
                yield return new WaitForEndOfFrame();
            }
            else
            {
                // Unscaled time keeps the stability wait running while the game's time scale is
                // zero.
                this.timeConnected += Time.unscaledDeltaTime;

                if (this.connected)
                {
                    // While under 5 s, the loop waits a frame and skips both the state machine and
                    // the queue.
                    if (this.timeConnected < 5f)
                    {
                        yield return new WaitForEndOfFrame();
                        continue;
                    }

                    if (!this.previouslyConnected)
                    {
                        if (this.ConnectionStateChanged != null)
                            this.ConnectionStateChanged(this.connected);
                        this.previouslyConnected = this.connected;
                    }
                }

                // The sign-in state machine runs on every loop pass while connected. Factory and
                // Login (and Register, unless an upgrade is required) push a new sign-in request
                // to the front of the queue. A step that is still waiting in the queue is not
                // pushed again.
                if (this.pendingLoginFlowRequest == null || !this.requests.Contains(this.pendingLoginFlowRequest))
                switch (this.state)
                {
                    case RESTAPIConnectionState.Factory:
                        // The Factory step posts the app id, app version and device id without
                        // Authorization, because state is Factory. A "registrationToken" in the
                        // reply moves both state and tokenType to Register.
                        this.CreateLoginFlowRequest(RESTAPIConnectionState.Factory, "reg/factory",
                                                    RESTAPIConnectionState.Register, "registrationToken", this.token,
                                                    new Dictionary<string, object>()
                                                    {
                            { "appId", ZalnoviaCore.GetBundleIdentifier() },
                            { "appVersion", ZalnoviaBackend_RESTAPI_Helpers.GetSafeAppVersion() },
                            { "deviceId", ZalnoviaCore.DeviceIdentifier() }
                                                    });
                        // If this step fails, state stays Factory, so the next pass queues it
                        // again after the backoff sleep that the failure raised.
                        break;
                    case RESTAPIConnectionState.Register:
                        // Register needs a Register token; holding any other type sends the chain
                        // back to Factory.
                        if (this.tokenType != RESTAPIConnectionState.Register)
                        {
                            this.state = RESTAPIConnectionState.Factory;
                        }
                        else if (!this.upgradeRequired)
                        {
                            // Exchanges the Register token for a "loginToken". gmtOffset uses only
                            // the Hours of the standard offset, so UTC+5:30 sends 5 and daylight
                            // saving time is ignored.
                            this.CreateLoginFlowRequest(RESTAPIConnectionState.Register, "api/game/register",
                                                        RESTAPIConnectionState.Login, "loginToken", this.token,
                                                        new Dictionary<string, object>()
                                                        {
                                { "gmtOffset", TimeZoneInfo.Local.BaseUtcOffset.Hours }
                                                        });
                        }
                        break;
                    case RESTAPIConnectionState.Login:
                        // Login accepts a Login or Access token; other types restart the chain
                        // from Factory.
                        if (this.tokenType != RESTAPIConnectionState.Login && this.tokenType != RESTAPIConnectionState.Access)
                        {
                            this.state = RESTAPIConnectionState.Factory;
                        }
                        else if (!this.upgradeRequired)
                        {// Get a new Login token from Refresh token
                            // A successful login_v2 moves to Access and raises LogInSuccess.
                            // Access itself queues nothing, so the state machine stays idle from
                            // then on.
                            this.CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/login_v2",
                                                        RESTAPIConnectionState.Access, "accessToken", this.token,
                                                        new Dictionary<string, object>());
                        }
                        break;
                    // Nothing is queued for Refresh here; the 401 handler below creates the
                    // refresh request itself.
                    case RESTAPIConnectionState.Refresh:
                        break;
                    default:
                        break;
                }

                // Only one request is in flight at a time. The coroutine yields inside the send
                // loop, so the next pass starts only after this request has been fully handled.
                if (this.activeRequest == null && this.requests.Count > 0)
                {
                    this.activeRequest = this.requests.First.Value;
                    this.requests.RemoveFirst();

                    // Taken before the cache swap and compared at the end, to tell whether the
                    // request was requeued during this pass.
                    var currentAttemptNumber = activeRequest.AttemptNumber;
                    if (activeRequest.OfflineRequestCache != null)
                    {
                        // Whatever the offline cache returns becomes the active request, and
                        // everything below uses that object.
                        this.activeRequest = activeRequest.OfflineRequestCache.GetCurrentRequest(this.activeRequest);
                    }

                    int maxRetries;
                    // Example: with MaxRetries 10 a request is dropped once AttemptNumber exceeds
                    // 11; with the restriction on, it is dropped once AttemptNumber exceeds 3.
                    if (!restrictMaxRequestRequeue)
                        maxRetries = this.activeRequest.MaxRetries + 1;
                    else
                        maxRetries = m_overrideRetryAttempts;

                    // A request over its limit gets one failure callback with status 0. The loop
                    // then goes straight to the next pass, with no backoff sleep, no counter
                    // update and no offline cache removal.
                    if (this.activeRequest.AttemptNumber > maxRetries)
                    {
                        if (this.activeRequest.FailureCallback != null)
                            this.activeRequest.FailureCallback(0, "Max Retries Attempted. All Failed.");
                        
                        this.activeRequest = null;
                        continue;
                    }

                    byte[] postData = null;
                    WWWForm formData = null;
                    
                    IDictionary<string, string> headers = this.activeRequest.Headers;

                    // A body is built only when there is a payload or raw data, and then the
                    // Content-Type header must be present, because the indexer throws on a missing
                    // key.
                    if (!string.IsNullOrEmpty(this.activeRequest.Payload) || this.activeRequest.RawData != null)
                    {
                        if (String.Equals(headers["Content-Type"], "application/json"))
                        {
                            if (!string.IsNullOrEmpty(this.activeRequest.Payload))
                            {
                                // JSON text is posted as UTF-8 bytes.
                                postData = System.Text.Encoding.UTF8.GetBytes(this.activeRequest.Payload);
                                BackendDebugLog(string.Format("[RESTAPI][{0}]: Posting {1}...", this.activeRequest.Url, this.activeRequest.Payload));
                            }
                            else
                            {
                                BackendDebugLog(string.Format("[RESTAPI][{0}]: Getting...", this.activeRequest.Url));
                            }
                        }
                        else if (String.Equals(headers["Content-Type"], "application/octet-stream"))
                        {
                            // Raw bytes are posted unchanged.
                            postData = this.activeRequest.RawData;
                        }
                        else if (headers["Content-Type"].StartsWith("multipart/form-data"))
                        {
                            formData = new WWWForm();

                            // Integer values use the int overload and all others use ToString, so
                            // every metadata value must be non-null.
                            foreach (var data in activeRequest.Metadata)
                            {
                                if (data.Value.GetType() == typeof(int))
                                {
                                    formData.AddField(data.Key, (int) data.Value);
                                }
                                else
                                {
                                    formData.AddField(data.Key, data.Value.ToString());
                                }
                            }
                            // The raw bytes travel as the form field "file", next to the metadata
                            // fields that include the "hash" added by Execute.
                            formData.AddBinaryData("file", activeRequest.RawData);
                            postData = formData.data;
                            // The plain multipart type is replaced by the form's own Content-Type,
                            // which carries the boundary used in the encoded body.
                            headers["Content-Type"] = formData.headers["Content-Type"];

                            // The entire payload is logged as hex, so large uploads produce long
                            // log lines.
                            var rawDataHex = System.BitConverter.ToString(activeRequest.RawData);
                            rawDataHex = rawDataHex.Replace("-", string.Empty);
                            BackendDebugLog("RawData " + rawDataHex);
                            BackendDebugLog("RawData length: " + activeRequest.RawData.Length);
                        }
                    }

                    // Only the Factory step goes without a credential. Register and Login steps
                    // send the token they are exchanging, and normal requests send the Access
                    // token.
                    if (this.state != RESTAPIConnectionState.Factory)
                    {
                        headers["Authorization"] = "Bearer " + this.token;
                    }
                    // gzip replies are decoded below when the encoding header says so. A nonce
                    // added next is kept across retries unless RequeueRequestWithBackoff removed
                    // it, so a retry without clearNonce resends the same value.
                    headers["Accept-Encoding"] = "gzip";
                        // Far as I know, all servers we hit will support gzip.

                    if (!headers.ContainsKey("Zalnovia-Nonce"))
                        headers["Zalnovia-Nonce"] = Guid.NewGuid().ToString();
                    
                    // Applied last, so a default header replaces any same-named header set above,
                    // Authorization included.
                    foreach (var defaultHeader in m_defaultHeaders)
                    {
                        headers[defaultHeader.Key] = defaultHeader.Value;
                    }

                    // The log uses a copy with the Bearer value hidden, while the real headers
                    // keep the token.
                    var loggedHeaders = new Dictionary<string, string>(headers);
                    if (loggedHeaders.ContainsKey("Authorization"))
                        loggedHeaders["Authorization"] = "Bearer <redacted>";
                    BackendDebugLog(string.Format("[RESTAPI][{0}]: Sending request headers {1}", this.activeRequest.Url, MiniJSON.Encode(loggedHeaders)));

                    // WWW receives the headers as a Dictionary. The using block disposes the WWW
                    // whether the request finished or timed out.
                    using (var request = new WWW(this.activeRequest.Url, postData, headers as Dictionary<string, string>))
                    {
                        // Checked once per frame. After more than Timeout seconds, the request is
                        // marked failed and abandoned without a response.
                        float timer = 0f;
                        bool failed = false;
                        while (!request.isDone)
                        {
                            if (timer > Timeout)
                            {
                                failed = true;
                                break;
                            }

                            timer += Time.unscaledDeltaTime;
                            yield return(null);
                        }

                        // statusCode stays 0 for a client timeout, missing response headers, a
                        // malformed status line or an exception, and all of these take the
                        // unreachable branch below.
                        int statusCode = 0;
                        string error = null;
                        string data = null;
                        byte[] recv = null;

                        IDictionary<string, object> decoded = null;
                        try
                        {
                            // On a timeout, data holds a fixed message and any WWW error text is
                            // logged, but statusCode is left at 0.
                            if (failed)
                            {
                                //don't worry about status, this was the CLIENT sitting in a corner.
                                //of course it is not giving a response, it never sent a request.
                                data = "Aborted request - client site timeout";
                                if (!String.IsNullOrEmpty(request.error))
                                {
                                    error = request.error;
                                    BackendDebugLogError(string.Format("[RESTAPI][{0}]: Raw error from Unity WWW object: {1}", this.activeRequest.Url, error));
                                }
                            }
                            else
                            {
                                IDictionary<string, string> responseHeaders = null;
                                responseHeaders = request.responseHeaders;
                                BackendDebugLog(string.Format("[RESTAPI][{0}]: Received response headers {1}", this.activeRequest.Url, MiniJSON.Encode(responseHeaders)));

                                // Parsed from the STATUS response header; 0 when that header is
                                // absent or malformed.
                                statusCode = this.GetResponseCode(request);

                                // Only a 200 with an octet-stream type is read as bytes; every
                                // other reply is read as text and decoded as JSON.
                                if (responseHeaders != null &&
                                        responseHeaders.ContainsKey("Content-Type") &&
                                        responseHeaders["Content-Type"].Contains("application/octet-stream") &&
                                        statusCode == 200)
                                {
                                    recv = request.bytes;
                                    if (responseHeaders.ContainsKey(ContentEncodingKey) &&
                                          responseHeaders[ContentEncodingKey] == "gzip")
                                        recv = request.bytes.GunZipBytes();

                                    var recvHex = System.BitConverter.ToString(recv);
                                    recvHex = recvHex.Replace("-", string.Empty);
                                    BackendDebugLog(string.Format("[RESTAPI][{0}]: Received raw response {1} (Length: {2})", request.url, recvHex, recv.Length));
                                }
                                else
                                {
                                    // The text path also gunzips when the encoding header says
                                    // gzip, replacing the text WWW produced.
                                    data = request.text;
                                    if (responseHeaders.ContainsKey(ContentEncodingKey) &&
                                          responseHeaders[ContentEncodingKey] == "gzip")
                                        data = request.bytes.GunZip();

                                    BackendDebugLog(string.Format("[RESTAPI][{0}]: Received raw response {1}", this.activeRequest.Url, data));
                                    try
                                    {
                                        // decoded stays null when the text is not valid JSON or is
                                        // JSON but not an object, for example an array; on a 200
                                        // the caller then receives an empty dictionary.
                                        decoded = MiniJSON.Decode(data) as IDictionary<string, object>;
                                    }
                                    catch
                                    {
                                        // Response was unable to be deserialized to json, most likely invalid json
                                        BackendDebugLogError(string.Format("[RESTAPI][{0}]: Failed to deserialize raw response {1}", this.activeRequest.Url, data));
                                    }
                                }

                                // An expired-token 401 with a readable message is logged as a
                                // warning, because the switch below recovers from it; other errors
                                // are logged as errors.
                                if (!String.IsNullOrEmpty(request.error))
                                {
                                    error = request.error;
                                    if (statusCode == 401 && decoded != null)
                                    {
                                        try
                                        {
                                            var errorMessage = decoded["message"] as string;
                                            if (String.Equals(errorMessage, "Expired token"))
                                            {
                                                // Specific error of an expired token
                                                // We'll handle re-logging in and automatically requeing the request
                                                BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Raw error from Unity WWW object: {1}", this.activeRequest.Url, error));
                                            }
                                        }
                                        catch
                                        {
                                            BackendDebugLogError(string.Format("[RESTAPI][{0}]: Raw error from Unity WWW object: {1}", this.activeRequest.Url, error));
                                        }
                                    }
                                    else
                                    {
                                        BackendDebugLogError(string.Format("[RESTAPI][{0}]: Raw error from Unity WWW object: {1}", this.activeRequest.Url, error));
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any exception thrown while reading the reply replaces data with its
                            // text; statusCode keeps whatever value was set before the throw.
                            data = string.Format("Caught exception making request: " + e);
                        }

                        //update local clock client time sync here.
                        if (decoded != null && decoded.ContainsKey("serverTime"))
                        {
                            string serverTime = decoded["serverTime"] as string;
                            if (serverTime != null) {
                                if (ServerTimeChanged != null)
                                    ServerTimeChanged(serverTime);
                            }
                        }

                        switch (statusCode)
                        {
                            case 401:
                                // Unauthorized
                                if (decoded != null && decoded.ContainsKey("message") && String.Equals(decoded["message"] as string, "Expired token"))
                                {
                                    switch (this.state)
                                    {
                                        // An expired token during the Register or Login step sends
                                        // the chain back to Factory. The failed request gets no
                                        // callback and is not retried.
                                        case RESTAPIConnectionState.Register: // We're getting a new register token from factory token, which failed
                                            this.state = RESTAPIConnectionState.Factory;
                                            break;
                                        case RESTAPIConnectionState.Login: // We're getting a new login token from register token, which failed
                                            this.state = RESTAPIConnectionState.Factory;
                                            break;
                                        default:
                                            // For any other state, the request is requeued at the
                                            // front with a new nonce, and then the refresh request
                                            // is put in front of it. The queue becomes refresh,
                                            // then the original, then the rest, and a successful
                                            // refresh stores the new access token before the retry
                                            // runs.
                                            BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received raw response {1} - will refresh token...", this.activeRequest.Url, data));
                                            this.RequeueRequestWithBackoff(200, "Refreshing access token...", true);
                                            // Use our refresh token to generate a new token
                                            this.CreateLoginFlowRequest(RESTAPIConnectionState.Refresh, "api/refresh",
                                                                        RESTAPIConnectionState.Access, "accessToken", this.token,
                                                                        new Dictionary<string, object>());
                                            break;
                                    }
                                }
                                else
                                {
                                    // Any other 401 is final: the failure callback receives the
                                    // raw response text.
                                    BackendDebugLogError(string.Format("[RESTAPI][{0}]: Received raw response {1}", this.activeRequest.Url, data));
                                    if (this.activeRequest.FailureCallback != null)
                                        this.activeRequest.FailureCallback(statusCode, data);
                                }
                                break;
                            case ERROR_CODE_BANNED:
                                // Forbidden - ie. User banned from using the zalnovia backend
                                BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received 403 response - player banned, not retrying", this.activeRequest.Url, data));
                                if (this.activeRequest.FailureCallback != null)
                                    this.activeRequest.FailureCallback(statusCode, error == null ? data : error);
                                break;
                            case 408:
                                // Request Timeout - Request explicitly timed out on server
                                BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received raw response {1} - backing off...", this.activeRequest.Url, data));
                                // Requeued with the same nonce, so the server receives the
                                // identical nonce again.
                                if (allowRequestRequeue)
                                    this.RequeueRequestWithBackoff(statusCode, error == null ? string.Format("Received raw response {0} - backing off...", data) : error, false);
                                else if (this.activeRequest.FailureCallback != null)
                                    this.activeRequest.FailureCallback(statusCode, error == null ? data : error);
                                break;
                            case 409:
                                // Invalid Request - reverting to server data
                                {
                                    // Stays empty when the reply has no "conflict" entry; a
                                    // non-string value becomes null. The request is not retried.
                                    string conflictData = string.Empty;
                                    if (decoded != null && decoded.ContainsKey("conflict"))
                                    {
                                        conflictData = decoded["conflict"] as string;
                                    }
                                    
                                    BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received conflict response! Conflict data: {1}", this.activeRequest.Url, conflictData));
                                    //Server should have given us current playerdata
                                    //we sent, now call the failure callback with the data we got from the server
                                    if (this.activeRequest.FailureCallback != null)
                                        this.activeRequest.FailureCallback(statusCode, conflictData);
                                }
                                break;
                            case 426:
                                // Upgrade Required
                                BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received raw response {1} - upgrade required...", this.activeRequest.Url, data));
                                // Sets the flag that stops the sign-in chain from advancing. The
                                // request is dropped without any callback; only the
                                // UpgradeRequired event signals it.
                                this.upgradeRequired = true;
                                if (this.UpgradeRequired != null)
                                    this.UpgradeRequired();
                                break;
                            case 429:
                                // Over Capacity - backoff
                                BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received raw response {1} - backing off...", this.activeRequest.Url, data));
                                // Requeued with a new nonce. When requeueing is off, the callback
                                // gets the response text even when WWW reported an error.
                                if (allowRequestRequeue)
                                    this.RequeueRequestWithBackoff(statusCode, error == null ? string.Format("Received raw response {0} - backing off...", data) : error, true);
                                else if (this.activeRequest.FailureCallback != null)
                                    this.activeRequest.FailureCallback(statusCode, data);
                                break;
                            case 0:
                                // Internet is unreachable - reset backoff strategy to a very small number
                                BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Internet is unreachable - backing off...", this.activeRequest.Url));
                                // Requeueing from here sets the backoff index to 1, so the next
                                // attempt comes after 1 s instead of climbing the table.
                                if (allowRequestRequeue)
                                    this.RequeueRequestWithBackoff(statusCode, error == null ? "Internet is unreachable - backing off..." : error, false);
                                else if (this.activeRequest.FailureCallback != null)
                                    this.activeRequest.FailureCallback(statusCode, error == null ? data : error);
                                break;
                            case 200:
                                // Success
                                // Reset the backoff in case we used it when hitting maintenance mode, or overcapacity
                                this.backOffStrategyIndex = 0;
                                // Bytes go to the raw callback, a decoded object to the dictionary
                                // callback, and anything else becomes an empty dictionary, so a
                                // 200 success callback always gets a non-null argument.
                                if (recv != null && this.activeRequest.RawDataSuccessCallback != null)
                                    this.activeRequest.RawDataSuccessCallback(recv);
                                else if (decoded != null && this.activeRequest.SuccessCallback != null)
                                    this.activeRequest.SuccessCallback(decoded);
                                else if (this.activeRequest.SuccessCallback != null)
                                    this.activeRequest.SuccessCallback(new Dictionary<string, object>());
                                break;
                            case 504:
                                // Gateway timeout - often getting this before connectivity is restored, try again
                                BackendDebugLogWarning(string.Format("[RESTAPI][{0}]: Received 504 response - backing off and retrying...", this.activeRequest.Url, data));
                                // Requeued with the same nonce, as for 408.
                                if (allowRequestRequeue)
                                    this.RequeueRequestWithBackoff(statusCode, error == null ? "Received 504 response {0} - backing off and retrying..." : error, false);
                                else if (this.activeRequest.FailureCallback != null)
                                    this.activeRequest.FailureCallback(statusCode, error == null ? data : error);
                                break;
                            default:

                                BackendDebugLogError(string.Format("[RESTAPI][{0}]: Received status code {1}", this.activeRequest.Url, statusCode));
                                BackendDebugLogError(string.Format("[RESTAPI][{0}]: Received raw response {1}", this.activeRequest.Url, data));

                                bool shouldCallFailureCallback = false;

                                // A 5xx is retried with a new nonce while AttemptNumber is below
                                // maxRetries. Example: with maxRetries 11, attempt 11 calls the
                                // failure callback instead of requeueing.
                                if (statusCode >= 500) //server side error -- try again.
                                {
                                    BackendDebugLogError(string.Format("[RESTAPI][{0}]: Retrying server request...", this.activeRequest.Url));

                                    if (allowRequestRequeue && activeRequest.AttemptNumber < maxRetries)
                                    {
                                        this.RequeueRequestWithBackoff(statusCode, error == null ? "Retrying server request..." : error, true);
                                    }
                                    else
                                    {
                                        shouldCallFailureCallback = true;
                                    }
                                }
                                else
                                {
                                    // Codes below 500 not handled above, including 4xx, 2xx other
                                    // than 200, and 3xx, go straight to the failure callback.
                                    shouldCallFailureCallback = true;
                                }

                                if (shouldCallFailureCallback && this.activeRequest.FailureCallback != null)
                                {
                                    this.activeRequest.FailureCallback(statusCode, error == null ? data : error);
                                }

                                break;
                        }

                        // A changed AttemptNumber means the request went back on the queue, so the
                        // cache keeps it. An unchanged number means it is finished, whether it
                        // succeeded or failed, so it is removed.
                        if (activeRequest.OfflineRequestCache != null)
                        {
                            if (activeRequest.AttemptNumber != currentAttemptNumber)
                            {
                                // There's been a retry added in - keep in the cache at a lower priority
                            }
                            else
                            {// This is a fully attempted request - remove from cache
                                activeRequest.OfflineRequestCache.RemoveFromCache(activeRequest);
                            }
                        }

                        this.activeRequest = null;
                        // Every handled attempt counts, so two 429 replies followed by a 200 give
                        // 3 requests, 1 success and 2 failures.
                        this.numRequests++;
                        if (statusCode > 0 && statusCode < 400)
                            this.numSuccessfulRequests++;
                        else
                            this.numFailedRequests++;
                    }

                    // The sleep runs after every handled request, so even at index 0 successive
                    // requests are at least 0.2 s apart.
                    float sleepTime = this.backoffStrategy[this.backOffStrategyIndex];
                    while (sleepTime > 0f)
                    {
                        sleepTime -= Time.unscaledDeltaTime;
                        yield return null;
                    }
                }
                else
                {
                    yield return new WaitForEndOfFrame();
                }
            }
        }
    }

    private void IncrementBackoffIndex()
    {
        // The index stops at the last entry, so repeated backoffs settle at 30 s.
        if (this.backOffStrategyIndex < this.backoffStrategy.Length - 1)
        {
            this.backOffStrategyIndex++;
        }
    }

    /// <summary>
    /// The request goes back to the front of the queue, not the back, so retries keep their order
    /// ahead of newer requests. clearNonce removes the Zalnovia-Nonce so the retry gets a new one and
    /// is not treated as the same submission.
    /// </summary>
    private void RequeueRequestWithBackoff(int status, string message, bool clearNonce)
    {
        // The retry event carries the nonce sent on the failed attempt, or an empty GUID string if
        // it had none, before the nonce may be cleared.
        EventRouter.Global.RouteEvent(GameEventCode.Network_RequestRetried,
            activeRequest.AttemptNumber, 
            status, 
            activeRequest.Url,
            message, 
            activeRequest.Headers.ContainsKey("Zalnovia-Nonce") ? activeRequest.Headers["Zalnovia-Nonce"] : Guid.Empty.ToString(),
            clearNonce);
        
        if (clearNonce && activeRequest.Headers.ContainsKey("Zalnovia-Nonce"))
            activeRequest.Headers.Remove("Zalnovia-Nonce");

        // Raising the attempt number is what the dequeue limit check and the offline cache
        // comparison rely on.
        activeRequest.AttemptNumber++;
        this.requests.AddFirst(this.activeRequest);

        if (status == 0)
        {
            this.backOffStrategyIndex = 1; // 1 is the lowest index with a backoff
        }
        else
        {
            // We'll always backoff to try to preven DoSing ourselves
            this.IncrementBackoffIndex();
        }
    }

    /// <summary>
    /// Builds a sign-in step and puts it at the front of the queue. On success it stores the token
    /// found under tokenKey and advances both state and tokenType to nextState. On failure it
    /// raises backoff and reports LogInFailure. The payload is serialised at once, and a null
    /// payload sends no body.
    /// </summary>
    private void CreateLoginFlowRequest(RESTAPIConnectionState currentState, string endpoint,
                                        RESTAPIConnectionState nextState, string tokenKey, string currentToken, IDictionary<string, object> payload)
    {
        var headers = new Dictionary<string, string>();
        headers["Content-Type"] = "application/json";

        var request = new RESTAPIRequest(this.hostPath + endpoint, payload != null ? MiniJSON.Encode(payload) : null, headers, (response) =>
        {
            // writeToken is false because WriteToken below runs only after tokenType has been
            // updated. Writing here would check the old type and skip saving an Access token.
            // A response with no token fails the step as an error status does.
            if (!response.ContainsKey(tokenKey))
            {
                // Raising the backoff spaces out the repeat that the state machine queues on its
                // next pass.
                this.IncrementBackoffIndex();
                if (this.LogInFailure != null)
                    this.LogInFailure(ZalnoviaBackend.AuthenticationError.Unknown, null, null);
                return;
            }
            this.SetToken(response[tokenKey] as string, false);
            this.tokenType = nextState;
            this.state = nextState;
            // Only a step that reaches Access can raise UserChanged. On the first sign-in
            // previousUserId is null, so the event always fires then.
            if (this.IsLoggedIn && !string.Equals(this.previousUserId, this.UserId))
            {
                if (this.UserChanged != null)
                    this.UserChanged(this.UserId);
                this.previousUserId = this.UserId;
            }

            // Only login endpoints such as login_v2 raise LogInSuccess; the factory, register and
            // refresh steps do not.
            if (endpoint.Contains("api/game/login"))
            {
                if (this.LogInSuccess != null) 
                    this.LogInSuccess(this.newPlayer, response);
                
                this.newPlayer = false;
            }
           
            
            this.WriteToken(); // write if and only if the token was accessToken
        },
        (statusCode, errorMessage) =>
        {
            Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
            // A 401 whose message contains "Incorrect scope" falls back to a stored Access token
            // if ReadToken finds one, and otherwise restarts from Factory.
            if (statusCode == 401)
            {
                try
                {
                    // A body that is not a JSON object, or that has no "message", throws here and
                    // is only logged; state is then left unchanged.
                    var decoded = MiniJSON.Decode(errorMessage) as IDictionary<string, object>;
                    if ((decoded["message"] as string).Contains("Incorrect scope"))
                    {
                        // The token we used is invalid, and we either have another token we can use,
                        // or need to login
                        if (this.ReadToken())
                        {
                            this.state = RESTAPIConnectionState.Access;
                        }
                        else
                        {
                            this.state = RESTAPIConnectionState.Factory;
                            this.tokenType = RESTAPIConnectionState.Factory;
                        }
                    }
                }
                catch(Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            // Every failed step raises the backoff, reports LogInFailure with Unknown and routes a
            // global request-failed event.
            this.IncrementBackoffIndex();
            if (this.LogInFailure != null) 
                this.LogInFailure(ZalnoviaBackend.AuthenticationError.Unknown, null, null);
            
            EventRouter.Global.RouteEvent(GameEventCode.Network_RequestFailed, statusCode, errorMessage);
        });
        // Recording the request lets the state machine skip queueing the same step while this one
        // waits.
        this.pendingLoginFlowRequest = request;
        this.requests.AddFirst(request);
    }

    private void CreateAssociateRequest(ZalnoviaSocial.ESocialProvider provider, IDictionary<string, object> payload, bool relogin)
    {
        var headers = new Dictionary<string, string>();
        headers["Content-Type"] = "application/json";
        // The content hash header is added only when the Game singleton exists and has a content
        // manager.
        if (ZalnoviaSingleton<Game>.Exists &&  Game.ContentManager != null)
        headers["Zalnovia-Hash-Version"] = Game.ContentManager.GlobalHash;

        var request = new RESTAPIRequest(this.hostPath + "api/game/associate", payload != null ? MiniJSON.Encode(payload) : null, headers, (response) =>
        {
            // A response with no token fails the association as an error status does.
            if (!response.ContainsKey("accessToken"))
            {
                if (this.AssociateFailure != null)
                    this.AssociateFailure(provider, ZalnoviaBackend.AssociationError.Unknown);
                return;
            }
            var accessToken = response["accessToken"] as string;
            // Claims from the returned token are decoded and their userId compared with the
            // current user.
            var tokenProps = this.GetTokenProperties(accessToken);
            bool isReceivingToken = this.UserId != (string)tokenProps["userId"];
            // A different userId is reported as AlreadyAssociated and also raised as a conflict
            // carrying the response and the new token; the current token is kept.
            if (isReceivingToken)
            {
                if (this.AssociateFailure != null)
                    this.AssociateFailure(provider, ZalnoviaBackend.AssociationError.AlreadyAssociated);

                if (this.AssociateConflict != null)
                    this.AssociateConflict(provider, response, accessToken);
            }
            else
            {
                // Same user: the token is replaced and saved, because SetToken writes by default
                // and tokenType is normally still Access at this point.
                this.SetToken(accessToken);
                if (this.AssociateSuccess != null)
                    this.AssociateSuccess(provider, response);

                if (relogin)
                {
                    this.upgradeRequired = false;
                    // The relogin sends the same social payload to login_v2, ahead of anything
                    // else in the queue.
                    this.CreateLoginFlowRequest(RESTAPIConnectionState.Login, "api/game/login_v2",
                                        RESTAPIConnectionState.Access, "accessToken", this.token,
                                        payload);
                }
            }
        },
        (statusCode, errorMessage) =>
        {
            if (this.AssociateFailure != null)
            {
                var error = ZalnoviaBackend.AssociationError.Unknown;
                // A 400 whose error text contains "Social mapping already exists" becomes
                // SameAccount; every other failure is Unknown.
                if (statusCode == 400 && errorMessage.Contains("Social mapping already exists"))
                {
                    error = ZalnoviaBackend.AssociationError.SameAccount;
                }

                this.AssociateFailure(provider, error);
            }
        });
        this.requests.AddLast(request);
    }

    private Dictionary<string, object> CreateSocialLoginPayload(string type, string accessToken)
    {
        // The provider name and the provider's access token are the two body fields that login_v2
        // and associate receive.
        return new Dictionary<string, object>()
        {
            { "socialType" , type },
            { "socialAccessToken", accessToken }
        };
    }

    private void OnSocialLoginSuccess(IDictionary<string, object> response)
    {
        this.SetToken(response["accessToken"] as string);
        if (!string.Equals(this.previousUserId, this.UserId))
        {
            if (this.UserChanged != null)
                this.UserChanged(this.UserId);
            this.previousUserId = this.UserId;
        }

        if (this.LogInSuccess != null)
            this.LogInSuccess(this.newPlayer, response);
        this.newPlayer = false;
    }

    private void OnSocialLoginFailed(int statusCode, string errorMessage)
    {
        Debug.LogError(string.Format("Received status code: {0} - {1}", statusCode, errorMessage));
        this.IncrementBackoffIndex();
        if (this.LogInFailure != null)
            this.LogInFailure(ZalnoviaBackend.AuthenticationError.Unknown, null, null);
    }

    private int GetResponseCode(WWW request)
    {
        // Returns 0 when there are no response headers or no STATUS entry, which sends the reply
        // down the unreachable path.
        int result = 0;
        if (request.responseHeaders == null)
        {
            Debug.LogError("no response headers.");
        }
        else
        {
            if (!request.responseHeaders.ContainsKey("STATUS"))
            {
                Debug.LogError("response headers has no STATUS.");
            }
            else
            {
                result = this.ParseResponseCode(request.responseHeaders["STATUS"]);
            }
        }
        return result;
    }

    private int ParseResponseCode(string statusLine)
    {
        int result = 0;
        // Example: "HTTP/1.1 200 OK" splits into three fields and gives 200. "HTTP/1.1 200" has
        // only two fields and gives 0, and so does a non-numeric second field.
        string[] statusFields = statusLine.Split(new char[]
        {
            ' '
        });
        if (statusFields.Length < 3)
        {
            Debug.LogError("invalid response status: " + statusLine);
        }
        else
        {
            if (!int.TryParse(statusFields[1], out result))
            {
                Debug.LogError("invalid response code: " + statusFields[1]);
            }
        }
        return result;
    }

    private bool ReadToken()
    {
        // Opens the backend Prefs file; WriteToken and migration later write through this same
        // instance.
        this.tokenPrefs = new Prefs(PrefsName, true);

        // Migration runs only when the backend prefs file is empty. It copies per-host tokens, and
        // the old single Prod token, from ZalnoviaPlayerPrefs.
        if (this.tokenPrefs.Count == 0)
        {
            this.TryMigrateTokens();
        }

        // The key depends on the current host type, so each host keeps its own stored token.
        var tokenKey = string.Format(PrefsTokenKey, this.hostType);
        var tokenString = this.ReadTokenForKey(tokenKey);
        ZalnoviaCore.Log("ZQ readtoken hosttype=" + this.hostType);

        // An empty value and the placeholder text both count as no token.
        if (!String.IsNullOrEmpty(tokenString) && tokenString != EmptyKeychainString)
        {
            if (this.ParseToken(tokenString))
            {
                var type = this.ReadTokenTypeForKey(string.Format(PrefsTokenTypeKey, this.hostType));
                // The type is stored as the enum's integer value. Only Access is accepted, so a
                // half-finished sign-in chain is never resumed from disk.
                if (type == (int)RESTAPIConnectionState.Access)
                {
                    this.token = tokenString;
                    this.tokenType = (RESTAPIConnectionState)type;
                    ZalnoviaCore.Log("Read token");
                    return true;
                }

                UnityEngine.Debug.LogError("Loaded non-Access token from disk! Ignored!");
                return false;
            }
            else
            {
                ZalnoviaCore.Log("ZQ parsetoken FALSE");
            }
        }

        ZalnoviaCore.Log("No token read.");
        return false;
    }

    private void TryMigrateTokens()
    {
        // Migration is attempted only when ZalnoviaPlayerPrefs has entries, and it visits every
        // host type name.
        if (ZalnoviaPlayerPrefs.LocalPrefs.Count > 0)
        {
            var names = Enum.GetNames(typeof(ZalnoviaBackend.HostType));
            for (int i = 0, size = names.Length; i < size; i++)
            {
                var newTokenKey = string.Format(PrefsTokenKey, names[i]);
                var newTokenTypeKey = string.Format(PrefsTokenTypeKey, names[i]);

                var readAccessToken = this.ReadTokenForKey(newTokenKey);
                if (!string.IsNullOrEmpty(readAccessToken) && readAccessToken != EmptyKeychainString)
                {
                    var readTokenType = this.ReadTokenTypeForKey(newTokenTypeKey);
                    // New token was found. Save it to tokenPrefs
                    this.tokenPrefs.SetString(newTokenKey, readAccessToken);
                    // The stored type is copied unchanged; ReadToken accepts the token later only
                    // if that type is Access.
                    this.tokenPrefs.SetInt(newTokenTypeKey, readTokenType);
                }
                else if (names[i] == "Prod")
                {
                    // No token found. Try old legacy key
                    readAccessToken = ZalnoviaPlayerPrefs.GetString(PrefsLegacyTokenKey, string.Empty, true);
                    // The legacy token is copied only under the Prod keys, for example
                    // RESTAPITokenProd, and only when it is non-empty and not the placeholder. Its
                    // type defaults to 0 when missing.
                    if (!string.IsNullOrEmpty(readAccessToken) && readAccessToken != EmptyKeychainString)
                    {
                        var readTokenType = ZalnoviaPlayerPrefs.GetInt(PrefsLegacyTokenTypeKey, 0, true);
                        // Legacy token found in ZalnoviaPlayerPrefs. Save it to tokenPrefs
                        this.tokenPrefs.SetString(newTokenKey, readAccessToken);
                        this.tokenPrefs.SetInt(newTokenTypeKey, readTokenType);
                    }
                }
            }
        }
    }

    private string ReadTokenForKey(string tokenKey)
    {
        // A missing key returns an empty string, which callers treat as no token.
        return this.tokenPrefs.GetString(tokenKey, string.Empty);
    }

    private int ReadTokenTypeForKey(string tokenTypeKey)
    {
        // A missing key returns 0.
        return this.tokenPrefs.GetInt(tokenTypeKey, 0);
    }

    private void WriteToken()
    {
        // Tokens from intermediate sign-in steps are never written to disk.
        if (this.tokenType != RESTAPIConnectionState.Access)
        {
            return; // only write if it's a final token
        }
        
        // Stored as the enum's integer value, the same form ReadToken compares against.
        var tokenIntValue = Convert.ToInt32(this.tokenType);
        var tokenKey = string.Format(PrefsTokenKey, this.hostType);
        var tokenTypeKey = string.Format(PrefsTokenTypeKey, this.hostType);

        // Both keys use the current host type, so changing HostType before a write stores the
        // token under the new host.
        tokenPrefs.SetString(tokenKey, this.token);
        tokenPrefs.SetInt(tokenTypeKey, tokenIntValue);

        ZalnoviaCore.Log("Wrote token to " + tokenKey);
    }

    public void SetToken(string tokenString, bool writeToken = true)
    {
        ZalnoviaCore.Log("Set token");
        // The claims are replaced before the token string. With writeToken on, the token is saved
        // only if tokenType is already Access.
        if (this.ParseToken(tokenString))
        {
            this.token = tokenString;
            if (writeToken)
            {
                this.WriteToken();
            }
        }
        else
        {
            ZalnoviaCore.LogError("Unable to parse token");
        }
    }

    private Dictionary<string, object> GetTokenProperties(string tokenString)
    {
        Dictionary<string, object> propsDictionary = null;
        // Expects three dot-separated parts (header, claims, signature). Any other count is logged
        // and returns null.
        string[] parts = tokenString.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 3)
        {
            Debug.LogError(string.Format("Invalid token! Incorrect number of parts detected: {0} - expected 3", parts.Length));
            return propsDictionary;
        }

        // The token may be missing some padding on the `=` at the end, make sure it is fully padded.
        for (int i = 0; i < 3; i++)
        {
            // Pads every part to a multiple of 4. A 10-character part has remainder 2 and gets
            // "=="; an 11-character part gets one "=". Only the middle part is decoded.
            for (int remainder = parts[i].Length % 4; remainder > 0 && remainder < 4; remainder++)
                parts[i] += '=';
        }

        // URL-safe characters '-' and '_' are mapped to '+' and '/' before decoding.
        var decodedBytes = Convert.FromBase64String(parts[1].Replace('-', '+').Replace('_', '/'));
        var decoded = System.Text.Encoding.UTF8.GetString(decodedBytes);
        // Malformed base64, or JSON that is not an object, throws out of this method rather than
        // returning null.
        var decodedDict = MiniJSON.Decode(decoded) as IDictionary<string, object>;
        propsDictionary = new Dictionary<string, object>(decodedDict.Count);
        foreach(var pair in decodedDict)
        {
            propsDictionary.Add(pair.Key, pair.Value);
        }
        return propsDictionary;
    }
    private bool ParseToken(string tokenString)
    {
        // Sets the claims that UserId, DeviceId and the association checks read.
        this.tokenProperties = this.GetTokenProperties(tokenString);
        return true;
    }

    public static void DeleteTokens()
    {
        // Static and file-only: the instance's in-memory token and claims stay as they are.
        var path = Prefs.BuildPath(PrefsName);

        try
        {
            using (StreamWriter writer = new StreamWriter(path))
            {
                writer.WriteLine(0);
                writer.Close();
            }
        }
        catch (Exception e)
        {
            ZalnoviaCore.Log("Unable to delete backend prefs tokens, " + e.Message);
        }
    }

    private void BackendDebugLog(string message)
    {
        // Each log helper writes to the core log and then raises the matching event with the same
        // text.
        ZalnoviaCore.Log(message);
        if (this.LogWritten != null)
            this.LogWritten(message);
    }

    private void BackendDebugLogError(string message)
    {
        ZalnoviaCore.LogError(message);
        if (this.LogErrorWritten != null)
            this.LogErrorWritten(message);
    }

    private void BackendDebugLogWarning(string message)
    {
        ZalnoviaCore.LogWarning(message);
        if (this.LogWarningWritten != null)
            this.LogWarningWritten(message);
    }

    // These methods handle adding to the RPS count as well as tracking successful and failed requests.
    private void SessionStarted()
    {
        // Resets the RPS window and the three request counters together, so RPS and the counts
        // always cover the same span.
        this.sessionStart = DateTime.UtcNow;
        this.numRequests = 0;
        this.numSuccessfulRequests = 0;
        this.numFailedRequests = 0;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus)
        {
            this.SessionStarted();
        }
    }

    private void AddRequestToQueue(RESTAPIRequest request)
    {
        // The first cache that claims the request takes ownership of it, and its ShouldQueue
        // decides whether the request joins the live queue now. Unclaimed requests always go to
        // the back of the queue.
        var shouldQueue = true;
        foreach (var offlineRequestCache in this.offlineRequestCaches)
        {
            if (offlineRequestCache.IsOfflineRequest(request))
            {
                request.OfflineRequestCache = offlineRequestCache;
                shouldQueue = offlineRequestCache.ShouldQueue(request);
                break;
            }
        }

        if (shouldQueue)
        {
            this.requests.AddLast(request);
        }
    }
    // <--- End New Code
}
