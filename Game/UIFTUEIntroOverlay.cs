/*
 * Runs the tutorial intro screen's Facebook sign-in, used to link an existing account.
 * SignInToFacebook shows a loading popup, then either goes straight to the success handler if
 * already logged in or starts a login whose result arrives through the social events. Those events
 * are handled only while this screen is transitioning in or shown. A successful login asks the
 * login manager to associate the account. Association success hides the tutorial and restarts the
 * game; failure closes the loading popup and shows a yes/no popup for the no-account case.
 */
using System.Collections;
using UnityEngine;

public class UIFTUEIntroOverlay : ZalnoviaScreenBase
{
    [SerializeField] private UIPopupSettings m_noAccountPopup;

    [Header("EDITOR DEBUG")]
    [SerializeField] private bool m_debugEditorTestSuccess;

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        // Attached here and detached in OnWillTransitionOut, so login results that arrive while
        // this screen is not shown are not handled by it.
        ZalnoviaSocial.NetworkLogInSuccess += ZalnoviaSocial_NetworkLogInSuccess;
        ZalnoviaSocial.NetworkLogInFail += ZalnoviaSocial_NetworkLogInFail;
    }

    public override void OnWillTransitionOut()
    {
        base.OnWillTransitionOut();

        ZalnoviaSocial.NetworkLogInSuccess -= ZalnoviaSocial_NetworkLogInSuccess;
        ZalnoviaSocial.NetworkLogInFail -= ZalnoviaSocial_NetworkLogInFail;
    }

    private void ShowLoadingPopup()
    {
        ZalnoviaScreenManager.OpenPopup(PopupNames.LoadingPopup);
        // Sorting the popup over 1000 places it above this overlay and the popups it shows.
        Game.ScreenManager.GetPopup(PopupNames.LoadingPopup).SetSortingOver(1000);
    }

    public void SignInToFacebook()
    {
        ShowLoadingPopup();

        if (ZalnoviaSocial.Get.IsLoggedIn(ZalnoviaSocial.ESocialProvider.k_eFacebook))
        {
            Debug.Log("Logged in to facebook, continue server check");
            // Reuses the event handler directly, so an existing login follows the same association
            // path as a fresh one.
            ZalnoviaSocial_NetworkLogInSuccess(ZalnoviaSocial.ESocialProvider.k_eFacebook);
        }
        else
        {
            Debug.Log("Login to facebook...");
            ZalnoviaSocial.Get.LogIn(ZalnoviaSocial.ESocialProvider.k_eFacebook);
        }
    }

    private void ZalnoviaSocial_NetworkLogInSuccess(ZalnoviaSocial.ESocialProvider provider)
    {
        Debug.Log("Social login success - should we associate now?");
        // Also opened here because this handler runs from the login event as well as from
        // SignInToFacebook.
        ShowLoadingPopup();

        Game.LoginManager.AssociateIfExists(provider, LoginManager_AssociateSuccess, LoginManager_AssociateFail);
    }

    private void ZalnoviaSocial_NetworkLogInFail(ZalnoviaSocial.ESocialProvider obj)
    {
        Debug.Log("Social Login fail (hit Back from facebook, didn't authorise, etc.). Doing nothing...");
        ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);
    }

    private void LoginManager_AssociateSuccess()
    {
        Game.FTUE.Hide();
        Game.Restart();
    }
    private void LoginManager_AssociateFail()
    {
        Debug.Log("LoginManager_AssociateFail. This means the user has no account associated with their Social login");
        ZalnoviaScreenManager.ClosePopup(PopupNames.LoadingPopup);

        // The first callback sets the yes/no popup's sorting over 100, and the coroutine started
        // below raises it to 1000 one frame later.
        UIYesNoPopup.Show(m_noAccountPopup,
            () => {
                ZalnoviaScreenBase noAccountPopup = Game.ScreenManager.GetPopupIfOpen(PopupNames.YesNoPopup);
                noAccountPopup.SetSortingOver(100);
            },
            null);
        StartCoroutine(DelayedBringYesNoPopupToTop());
    }

    private IEnumerator DelayedBringYesNoPopupToTop()
    {
        // Waits one frame so that GetPopupIfOpen can find the popup that Show just opened.
        yield return null;

        ZalnoviaScreenBase yesNoPopup = Game.ScreenManager.GetPopupIfOpen(PopupNames.YesNoPopup);
        yesNoPopup.SetSortingOver(1000);
    }

    private IEnumerator EDITOR_DelayedFakeAssociateResponse()
    {
        // Simulates a server reply after a random delay of 0.5 to 1.5 seconds, with the result
        // chosen by the editor debug flag.
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1.5f));

        if (m_debugEditorTestSuccess)
        {
            LoginManager_AssociateSuccess();
        }
        else
        {
            LoginManager_AssociateFail();
        }
    }
}
