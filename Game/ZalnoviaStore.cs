/*
 * A ZalnoviaSingleton front for Billing.StoreBilling: Awake marks it set up, and Purchase passes
 * the billing callback's paid flag on as PurchaseComplete when true or PurchaseIsCancelled when
 * false.
 */
using System;
using UnityEngine;

/// <summary>
/// The platform store: set up once created, and it raises PurchaseComplete, PurchaseHasFailed or
/// PurchaseIsCancelled with the device store's answer to a purchase.
/// </summary>
public class ZalnoviaStore : ZalnoviaSingleton<ZalnoviaStore>
{
    public event Action StoreSetup;
    public event Action<string, bool> PurchaseComplete;
    public event Action PurchaseHasFailed;
    public event Action PurchaseIsCancelled;

    public bool IsStoreSetup { get; private set; }

    private void Awake()
    {
        IsStoreSetup = true;
        // This fires during Awake, so handlers added after creation never see it and should check
        // IsStoreSetup instead.
        StoreSetup?.Invoke();
    }

    public string GetPrice(string productId)
    {
        return Billing.StoreBilling.GetPrice(productId);
    }

    public void Purchase(string productId)
    {
        // A null or empty id fails at once without reaching the billing call.
        if (string.IsNullOrEmpty(productId))
        {
            ZalnoviaCore.LogError("[ZalnoviaStore] - No product to purchase");
            PurchaseHasFailed?.Invoke();
            return;
        }

        ZalnoviaCore.Log("[ZalnoviaStore] - Purchasing " + productId);
        Billing.StoreBilling.Purchase(productId, paid =>
        {
            if (paid)
            {
                // The second argument is always false from this call.
                PurchaseComplete?.Invoke(productId, false);
            }
            else
            {
                PurchaseIsCancelled?.Invoke();
            }
        });
    }
}
