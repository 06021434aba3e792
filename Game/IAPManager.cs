using UnityEngine;

/// <summary>
/// The game's in-app purchases: starts a purchase through the platform store and answers the
/// store's prices of its products.
/// </summary>
public class IAPManager : ZalnoviaSingleton<IAPManager>
{
    public void StartIAPPurchase(string iapId)
    {
        ZalnoviaSingleton<ZalnoviaStore>.Get.Purchase(iapId);
    }

    /// <summary>
    /// The price as a plain number string, or null when the store does not know the product.
    /// </summary>
    public void GetIAPReferencePrice(string iapId, out string referencePrice)
    {
        referencePrice = ZalnoviaSingleton<ZalnoviaStore>.Get.GetPrice(iapId);
    }

    /// <summary>
    /// The price as the store shows it, or an empty string when the store does not know the product.
    /// </summary>
    public void GetIAPFormattedPrice(string iapId, out string formattedPrice)
    {
        formattedPrice = ZalnoviaSingleton<ZalnoviaStore>.Get.GetPrice(iapId) ?? string.Empty;
    }
}
