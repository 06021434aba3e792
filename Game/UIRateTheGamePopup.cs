/*
 * Offers a fixed Gold reward for rating the game. Both buttons end in CloseWithReward, so the
 * reward is claimed whether the player dismisses or goes on to the platform page.
 */
using UnityEngine;

public class UIRateTheGamePopup : ZalnoviaScreenBase
{
    public const int Gold = 2500;

    [SerializeField]
    private ZalnoviaText m_rewardText = null;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        m_rewardText.text = Game.Localise(LocalisationKeys.RATE_POPUP_REWARD, Gold.ToString("N0"));
    }

    public void Dismiss()
    {
        CloseWithReward();
    }

    public void OpenRatePopup()
    {
        CloseWithReward();

        ZalnoviaSingleton<Game>.Get.GoToPlatformPage();
    }

    private void CloseWithReward()
    {
        ZalnoviaSaveManager<Save>.Current.GetRatePopupReward();

        Close();
    }
}
