using UI.Screens;
using UnityEngine;

/// <summary>
/// Tells the player of a new special offer, shown as the store shows it; the offer then counts as
/// seen.
/// </summary>
public class UINewSpecialOfferPopup : ZalnoviaPopupBase<UINewSpecialOfferPopup.Data>
{
    #region Data

    public class Data : ZalnoviaPopupData
    {
        public Data(string offerID) : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            OfferID = offerID;
        }

        public string OfferID { get; protected set; }
    }

    #endregion

    [Header("New Special Offer Popup")]
    [SerializeField] UIStoreOfferItem m_offerItem = null;

    protected override void OnDataReceived(Data data)
    {
        base.OnDataReceived(data);

        var storeManager = ZalnoviaSingleton<StoreManager>.Get;
        storeManager.Offers.Find(o => o.Id == data.OfferID)?.SetSeen();

        // The offer item shows the store's current offers by index.
        int index = storeManager.GetCurrentOffers().FindIndex(o => o.Id == data.OfferID);
        if (index < 0 || !m_offerItem.SetIndex(index))
        {
            Close();
        }
    }

    /// <summary>
    /// Button: see the offer in the store.
    /// </summary>
    public void GoToStore()
    {
        Close();
        UIStoreScreen.Show(EStoreSection.SpecialOffer);
    }
}
