// Stand-in for the device's app-store billing (the platform store that charges real money), which
// is not here: it knows no product prices, and every purchase answers cancelled, unpaid. Only a
// test's own call (StandInPayNextPurchase) makes the next purchase answer paid.
using System;

namespace Billing
{
    public static class StoreBilling
    {
        static bool s_payNextPurchase;

        /// <summary>
        /// Stand-in only, for tests: the next purchase answers paid.
        /// </summary>
        public static void StandInPayNextPurchase()
        {
            s_payNextPurchase = true;
        }

        /// <summary>
        /// The price the store shows for a product; null, as no product is known here.
        /// </summary>
        public static string GetPrice(string productId)
        {
            return null;
        }

        /// <summary>
        /// Asks the store to charge for the product; onResult gets true when paid.
        /// </summary>
        public static void Purchase(string productId, Action<bool> onResult)
        {
            bool paid = s_payNextPurchase;
            s_payNextPurchase = false;
            onResult(paid);
        }
    }
}
