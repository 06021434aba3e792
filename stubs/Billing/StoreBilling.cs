// Stand-in for the device's app-store billing (the platform store that charges real money), which
// is not here: it knows the game's products and their prices, and every purchase answers
// cancelled, unpaid.
using System;
using System.Collections.Generic;

namespace Billing
{
    public static class StoreBilling
    {
        // The products the store sells, with their prices, as set up in the store's console.
        static readonly Dictionary<string, string> s_prices = new Dictionary<string, string>
        {
            { "cash_small", "0.99" },
        };

        /// <summary>
        /// The price the store shows for a product; null for a product it does not sell.
        /// </summary>
        public static string GetPrice(string productId)
        {
            string price;
            return productId != null && s_prices.TryGetValue(productId, out price) ? price : null;
        }

        /// <summary>
        /// Asks the store to charge for the product; onResult gets true when paid.
        /// </summary>
        public static void Purchase(string productId, Action<bool> onResult)
        {
            onResult(false);
        }
    }
}
