/*
 * Keeps the game's server content (cards, series, crates, liveries and divisions) in a per-user
 * save cache and pushes it into the other managers. Awake marks a sync as required and picks the
 * REST network interface, and Initialise binds the save record that the cache members read.
 * RetrieveLatestContent runs a coroutine that fills a dictionary through that interface. When the
 * reply is non-empty and has no error, it is stored in SaveData. SetStateFromCache later decodes
 * the stored JSON and hands it to each manager, which clears RequiresSync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ContentManager : MonoBehaviour
{
    /// <summary>
    /// Persisted cache record that holds the last reply as a JSON string, with its global hash
    /// beside it.
    /// </summary>
    [Serializable]
    public class SaveData : ZalnoviaSave
    {
        /// <summary>
        /// Reset value after ClearCache. Because it is non-empty, it does not by itself make
        /// IsContentCached false.
        /// </summary>
        public string m_globalHash = "nohash";
        public string m_contentResponse = string.Empty;

        public SaveData() {}

        public IDictionary<string, object> GetCachedResponse()
        {
            // Returns null if the stored text does not decode to a JSON object.
            return MiniJSON.Decode(m_contentResponse) as IDictionary<string, object>;
        }

        public bool IsContentCached()
        {
            // Both fields must be non-empty. After ClearCache, it is the empty m_contentResponse
            // that reports no cache.
            return !string.IsNullOrEmpty(m_globalHash) && !string.IsNullOrEmpty(m_contentResponse);
        }

        public void CacheContent(IDictionary<string, object> response)
        {
            ResponseHelper helper = new ResponseHelper(response);
            // A reply without a globalhash key stores an empty hash. IsContentCached then returns
            // false even though the response text is kept.
            m_globalHash = helper.GetString("globalhash", string.Empty);
            // The whole reply is re-encoded as JSON and written through SaveManager.Save before
            // the log line.
            m_contentResponse = MiniJSON.Encode(response);
            SaveManager.Save();
            Debug.Log("[ContentManager] Got new content - cache with: " + m_globalHash);
        }

        public void ClearCache()
        {
            // Only resets the fields in memory. Unlike CacheContent, it does not call
            // SaveManager.Save.
            m_globalHash = "nohash";
            m_contentResponse = string.Empty;
        }
    }

    // Components
    private IContentManagerNetworkInterface m_networkInterface;

    // Save
    private SaveData m_save;

    // Overriding source data
    [SerializeField] private string m_overrideHash = string.Empty;

    // Properties
    public bool RequiresSync { get; protected set; }
    /// <summary>
    /// A non-empty inspector override wins over the saved hash. Otherwise this reads m_save, so
    /// Initialise_User must have bound it first.
    /// </summary>
    public string GlobalHash
    {
        get
        {
            if (!string.IsNullOrEmpty(m_overrideHash))
            {
                return m_overrideHash;
            }
            return m_save.m_globalHash;
        }
    }
    public bool IsContentCached 
    { 
        get
        {
            return m_save.IsContentCached();
        }
    }

    void Awake()
    {
        Awake_Server();

    }

    public void Initialise()
    {
        Initialise_Data();
        Initialise_User();
    }

    public void SetupContent()
    {
        
    }
      
    public void Initialise_Data()
    {

    }


    public void ClearData()
    {

    }

    protected void Initiaiise_LocalUser()
    {
        if (ZalnoviaSaveManager<Save>.HasInstance)
        {
            
        }
    }

    protected void SetCrateRecord_LocalUser(CrateRecord crateRecord)
    {
    }

    protected void ResetCrateRecords_LocalUser()
    {
        if (ZalnoviaSaveManager<Save>.HasInstance)
        {
            
        }
    }

    void Awake_Server()
    {
        RequiresSync = true;
        m_networkInterface = new ContentManagerRestNetworkInterface();
    }

    /// <summary>
    /// ClearData runs first, then each manager reads its own part of the same reply in the order
    /// below. RequiresSync turns false only if all of them return without throwing.
    /// </summary>
    private void SetState(ResponseHelper data)
    {
        ClearData();

        // Load the card data
        Game.CardManager.SetCardDataFromServer(data);

        // Load the series details
        Game.SeriesList.SetDataFromServer(data);

        // Load the crate data
        CrateManager.Get.SetDataFromServer(data);

        // Liveries
        LiveriesManager.Get.UpdateLiveryData(data);

        // Divisions
        Game.LeaderboardManager.SetDivisionDataFromServer(data);

        RequiresSync = false;
    }

    /// <summary>
    /// Does nothing when no content is cached, so RequiresSync stays as it was: true from Awake
    /// until some SetState completes.
    /// </summary>
    public void SetStateFromCache()
    {
        if(IsContentCached)
        {
            IDictionary<string, object> responseData = m_save.GetCachedResponse();
            ResponseHelper responseHelper = new ResponseHelper(responseData);
            SetState(responseHelper);
        }
    }

    /// <summary>
    /// Returns at once. The callbacks fire from the coroutine after the network request ends, at
    /// least one frame later, and either may be null.
    /// </summary>
    public void RetrieveLatestContent(Action OnSuccess, Action OnFailure)
    {
        StartCoroutine(OnLatestContentRetrieved(OnSuccess, OnFailure));
    }

    /// <summary>
    /// Waits for the network coroutine to finish filling the response before checking it. A
    /// response containing "errorCode" is a failure and is not cached. Anything else is reported
    /// as success; an empty response (no one logged in) is not cached, so the cached content
    /// stays. The content is not applied here; SetStateFromCache does that.
    /// </summary>
    IEnumerator OnLatestContentRetrieved(Action OnSuccess, Action OnFailure)
    {
        IDictionary<String, object> response = new Dictionary<String, object>();
        Debug.Log("[ContentManager] - Get latest content - using server");
        // The nested StartCoroutine makes this coroutine wait until the interface's enumerator
        // finishes. The args parameter is passed as null.
        yield return StartCoroutine(m_networkInterface.getLatestContent(null, response));

        ResponseHelper responseData = new ResponseHelper(response);
        bool hasError = responseData.ContainsKey("errorCode");
        if (hasError)
        {
            if(OnFailure != null)
            {
                OnFailure();
            }
            yield break;
        }

        if (response.Count > 0)
        {
            m_save.CacheContent(response);
        }

        if(OnSuccess != null)
        {
            OnSuccess();
        }
    }

    /// <summary>
    /// Leaves m_save unchanged when no save manager instance exists, so it stays null after a call
    /// made without one.
    /// </summary>
    public void Initialise_User()
    {
        if (ZalnoviaSaveManager<Save>.HasInstance)
        {
            m_save = ZalnoviaSaveManager<Save>.Current.m_contentSave;
        }
    }

    /// <summary>
    /// Requires Initialise_User to have bound m_save. RequiresSync and the data already loaded into
    /// the managers are left as they are.
    /// </summary>
    public void ClearCache()
    {
        m_save.ClearCache();
    }
}
