// Stand-in for Unity IAP (namespace UnityEngine.Purchasing): StoreManager.cs and UIBoost.cs import
// it but use nothing from it (purchases go through the game's own IAPManager/ZalnoviaStore and the
// backend), so the namespace is only declared; nothing is ever paid for here.
namespace UnityEngine.Purchasing
{
}
