using UnityEngine;

/// <summary>
/// The bar at the top of the main screens: the player's soft and premium currency, shown as the
/// bar comes in and again on each currency change.
/// </summary>
public class UITopBar : ZalnoviaScreenBase
{
    [SerializeField]
    private ZalnoviaTextPro m_softCurrencyLabel;

    [SerializeField]
    private ZalnoviaTextPro m_premiumCurrencyLabel;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        SubscribeToEvent(RefreshCurrencies, F1EventCode.CurrencyChanged);

        RefreshCurrencies();
    }

    private void RefreshCurrencies()
    {
        m_softCurrencyLabel.text = Game.SessionState.GetSoftCurrencyFormatted();
        m_premiumCurrencyLabel.text = Game.SessionState.GetPremiumCurrencyFormatted();
    }
}
