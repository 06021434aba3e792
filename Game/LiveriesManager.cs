/*
 * Keeps the player's livery state in step with the server. SetLivery shows the new livery on the
 * local player before sending the equip request. UpdateFromServer and UpdateLiveryData write
 * ownership and prices onto the shared LiverySettings assets, which CarLivery and the rest of the
 * game then read, and UpdateFromServer also applies the equipped selection. PurchaseLivery checks
 * affordability, opens a loading popup and starts a short delayed coroutine that calls the
 * backend; on success that coroutine marks the livery owned and raises currency and audio events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LiveriesManager : ZalnoviaSingleton<LiveriesManager>
{
    //Server
    const string kEquipLiveryEndPoint = "/api/game/equiplivery";
    
    [SerializeField] LiveriesDatabase m_database = default;

    Coroutine m_purchaseCoroutine;

    /// <summary>
    /// The livery must have all four slots set, because each Id is read directly.
    /// </summary>
    public void SetLivery(CarLivery livery)
    {
        var data = new Dictionary<string, object>
        {
            { "liveryId", livery.Decals.Id},
            { "colourId", livery.ColourPrimary.Id},
            { "colourId2", livery.ColourSecondary.Id},
            { "colourId3", livery.ColourTertiary.Id}
        };

        Game.Get.PlayerLivery = livery; //first update player visuals immediately, before sending the server request, for a snappier look for the player
        Game.NetworkRequest(kEquipLiveryEndPoint, data, null, null, false, 10); 
    }

    public void UpdateFromServer(IDictionary<string, object> response)
    {
        ResponseHelper responseHelper = new ResponseHelper(response);

        List<IDictionary<string, object>> livRaw = responseHelper.GetList<IDictionary<string, object>>("liveries");
        // Ownership is only ever set to true here; liveries missing from the list keep their
        // current IsOwned.
        if (livRaw != null && livRaw.Count > 0)
        {
            string liveriesOwned = string.Empty;
            foreach (var rawData in livRaw)
            {
                ResponseHelper responeData = new ResponseHelper(rawData);
                // A missing id becomes empty, which GetLivery treats as unknown, leading to the
                // warning branch.
                string livId = responeData.GetString("id", string.Empty);
                LiverySettings livery = m_database.GetLivery(livId);
                if (livery != null)
                {
                    livery.IsOwned = true;
                    liveriesOwned += (livId + ", ");
                }
                else
                {
                    Debug.LogWarning($"Server sent information about a livery that doesn't exist on the client: {livId}");
                }
            }
            // For ids "a" and "b" this logs "Liveries owned: a, b, ", keeping the trailing
            // separator.
            Log("Liveries owned: " + liveriesOwned);
        }

        if (Game.Get.PlayerLivery == null)
            Game.Get.PlayerLivery = new CarLivery();

        // An empty ID leaves that slot of the player livery unchanged, because SetFromGuids skips
        // empty IDs.
        string livId2 = responseHelper.GetString("liveryId", string.Empty);
        string livColour = responseHelper.GetString("liveryColourId", string.Empty);
        string livColour2 = responseHelper.GetString("liveryColourId2", string.Empty);
        string livColour3 = responseHelper.GetString("liveryColourId3", string.Empty);
        Game.Get.PlayerLivery.SetFromGuids(livId2, livColour, livColour2, livColour3);
    }

    /// <summary>
    /// Maps Id to asset from decals first and complete liveries second, so a complete livery
    /// replaces a decal with the same Id; server entries with unknown ids are ignored.
    /// </summary>
    public void UpdateLiveryData(ResponseHelper responseHelper)
    {
        // we just need to update the data if they exist
        List<IDictionary<string, object>> livRaw = responseHelper.GetList<IDictionary<string, object>>("liveries");

        Dictionary<string, LiverySettings> dict = new Dictionary<string, LiverySettings>();

        foreach (var decal in m_database.Decals)
        {
            dict[decal.Id] = decal;
        }
        
        foreach (var livery in m_database.CompleteLiveries)
        {
            dict[livery.Id] = livery;
        }

        foreach (IDictionary<string, object> response in livRaw)
        {
            ResponseHelper data = new ResponseHelper(response);
            string id = data.GetString("id", string.Empty);
            if (dict.ContainsKey(id))
            {
                LiverySettings livery = dict[data.GetString("id", string.Empty)];
                // A missing cost reads as 0, which also marks the livery owned below.
                livery.Price = data.GetInt("cost", 0);

                if(livery.Price == 0)
                {
                    //our base liveries don't have an ownershipID, so just mark them as owned
                    livery.IsOwned = true;
                }
            }
        }
    }

    /// <summary>
    /// When the player cannot afford the price, only the not-enough-currency popup opens and
    /// neither callback runs.
    /// </summary>
    public void PurchaseLivery(string guid, Action onSuccess = null, Action onFailure = null)
    {
        // An unknown guid is priced at 0 by GetLiveryPrice, after an error is logged.
        if (Game.SessionState.CanAffordLivery(GetLiveryPrice(guid)))
        {
            ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);
            ZalnoviaSingleton<AnalyticsCollector>.Get.LiveryPurchaseStart(m_database.GetLivery(guid));
            m_purchaseCoroutine = StartCoroutine(DelayedPurchase(guid, onSuccess, onFailure));
        }
        else
        {
	        UINotEnoughCurrencyPopup.Data data = new UINotEnoughCurrencyPopup.Data(true);
	        ZalnoviaScreenManager.OpenPopup(PopupNames.NotEnoughCurrencyPopup, data);
        }
    }

    IEnumerator DelayedPurchase(string guid, Action onSuccess = null, Action onFailure = null)
    {
        // Waits 0.3 seconds of scaled game time before the backend call, with the loading popup
        // already showing.
        yield return new WaitForSeconds(0.3f);

        // The success callback marks the asset owned, plays the purchase sound, closes the loading
        // popup, signals the currency change and reports analytics before onSuccess runs;
        // onFailure goes straight to the backend call.
        BackendAPI.PurchaseLivery(guid, () =>
        {
            m_database.GetLivery(guid).IsOwned = true;
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, "Generic_Purchase");
            ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
            EventRouter.Global.RouteEvent(F1EventCode.CurrencyChanged);
            ZalnoviaSingleton<AnalyticsCollector>.Get.LiveryPurchaseComplete();
            onSuccess?.Invoke();
        }, onFailure);
        // Cleared as soon as the backend call is issued, not when its callbacks run.
        m_purchaseCoroutine = null;
    }

    /// <summary>
    /// Searches plain decals before complete liveries, the reverse of the order used by
    /// LiveriesDatabase.GetLivery.
    /// </summary>
    int GetLiveryPrice(string guid)
    {
        foreach(var decal in m_database.Decals)
        {
            if(decal.Id == guid)
            {
                return decal.Price;
            }
        }
        foreach(var complete in m_database.CompleteLiveries)
        {
            if(complete.Id == guid)
            {
                return complete.Price;
            }
        }
        LogError("Unable to find a price for Livery - " + guid);
        return 0;
    }

    /// <summary>
    /// Each log helper prefixes the message with a bold, coloured [LivMan] tag before passing it to
    /// ZalnoviaCore.
    /// </summary>
    void Log(string message)
    {
        message = $"<b><color=#f4a142>[LivMan]</color></b> {message}";
        ZalnoviaCore.Log(message);
    }
    void LogWarning(string message)
    {
        message = $"<b><color=#f4a142>[LivMan]</color></b> {message}";
        ZalnoviaCore.LogWarning(message);
    }
    void LogError(string message)
    {
        message = $"<b><color=#f4a142>[LivMan]</color></b> {message}";
        ZalnoviaCore.LogError(message);
    }

}
