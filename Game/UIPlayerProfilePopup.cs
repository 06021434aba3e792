/*
 * Shows one of two panels depending on whether the player's account is associated with Facebook,
 * and keeps that choice current while the screen is open. On transition in it subscribes to the
 * login manager's association-success event and refreshes at once, and on transition out it
 * unsubscribes, so the refresh handler only runs while the screen is showing.
 */
using UnityEngine;

public class UIPlayerProfilePopup : ZalnoviaScreenBase
{
    [SerializeField]
    private GameObject m_whenLoggedIn = null;

    [SerializeField]
    private GameObject m_whenNotLoggedIn = null;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Paired with the removal in OnWillTransitionOut; without it, each showing would add
        // another handler to the event.
        Game.LoginManager.AssociateSuccess += LoginManagerAssociateSuccess;

        RefreshAssociatedState();
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        Game.LoginManager.AssociateSuccess -= LoginManagerAssociateSuccess;
    }

    private void LoginManagerAssociateSuccess(ZalnoviaSocial.ESocialProvider provider, System.Collections.Generic.IDictionary<string, object> response)
    {
        RefreshAssociatedState();
    }

    private void RefreshAssociatedState()
    {
        bool isAssociated = ZalnoviaSingleton<ZalnoviaBackend>.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eFacebook);

        // The two objects always take opposite states, so exactly one panel is active.
        m_whenLoggedIn.SetActive(isAssociated);
        m_whenNotLoggedIn.SetActive(!isAssociated);
    }

    public void ConnectToFacebook()
    {
        Game.LoginManager.StartAssociateWithUI();
    }

    public void GoToLiveryScreen()
    {
        Close();

        ZalnoviaScreenManager.GoToScreen(ScreenNames.CarCustomisationScreen);
    }
}
