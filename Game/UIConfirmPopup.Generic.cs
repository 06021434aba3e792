/*
 * Runs a confirm popup with one or two buttons, set up from its data. OnDataReceived sets the
 * button labels, shows or hides the cancel and close buttons, and may subscribe to backend
 * connection changes. Confirm and Cancel run the base handler first and then the matching action
 * from the data. The connection handler is removed in OnWillTransitionOut.
 */
using UnityEngine;

using UMP;

public class UIConfirmPopup<T> : ZalnoviaPopupBase<T> where T : UIConfirmPopup.Data
{
    [SerializeField]
    private ZalnoviaText m_confirmText;

    [SerializeField]
    public ZalnoviaButton m_cancelButton;

    [SerializeField]
    private ZalnoviaText m_cancelText;

    [SerializeField]
    public ZalnoviaButton m_closeButton;

    [SerializeField]
    public CanvasGroup m_closeButtonCanvasGroup;

    /// <summary>
    /// Closes on any connection change; the connected value is not read.
    /// </summary>
    private void OnConnectionStateChanged(bool connected)
    {
        Close();
    }

    public override void OnWillTransitionOut()
    {
        ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged -= OnConnectionStateChanged;
    }

    protected override void OnDataReceived(T popupData)
    {
        base.OnDataReceived(popupData);

        if (m_confirmText != null)
        {
            m_confirmText.LocalisationKey = popupData.m_confirmButtonText;
        }

        var isOneButon = popupData.m_isOneButton;

        if (m_cancelButton != null)
        {
            m_cancelButton.gameObject.SetActive(!isOneButon);
            if (!isOneButon)
            {
                if (m_cancelText != null)
                {
                    m_cancelText.LocalisationKey = popupData.m_cancelButtonText;
                }
            }
        }

        if (m_closeButton != null)
        {
            // The close button appears only with two buttons and when the data asks for it. The
            // data chooses whether it acts as Cancel or Close.
            var showCloseButton = !isOneButon && popupData.m_showCloseButton;
            m_closeButton.gameObject.SetActive(showCloseButton);
            if (showCloseButton)
            {
                m_closeButton.ActionType = m_data.m_closeButtonTriggersCancel ? ButtonActionType.Cancel : ButtonActionType.Close;
            }

            if (m_closeButtonCanvasGroup != null)
            {
                // The alpha is also set, so a hidden close button is invisible through its canvas
                // group as well.
                m_closeButtonCanvasGroup.alpha = (showCloseButton ? 1 : 0);
            }
        }

        if (m_data.m_closeIfNoConnection == true)
        {
            // This subscription is removed again in OnWillTransitionOut.
            ZalnoviaSingleton<ZalnoviaBackend>.Get.ConnectionStateChanged += OnConnectionStateChanged;
        }

        // A back action is applied only when the data sets one.
        if (m_data.m_backActionType.HasValue)
        {
            this.BackAction = m_data.m_backActionType.Value;
        }
    }

    public override void Confirm(GameObject source)
    {
        base.Confirm(source);

        if(m_data != null && m_data.ConfirmAction != null)
        {
            m_data.ConfirmAction();
        }
    }

    public override void Cancel(GameObject source)
    {
        base.Cancel(source);

        if (m_data != null && m_data.CancelAction != null)
        {
            m_data.CancelAction();
        }
    }

    /// <summary>
    /// A one-button popup runs its confirm action on back. Any other popup runs its cancel action,
    /// so confirm is never run there even when no cancel action is set. The base back handling runs
    /// afterwards.
    /// </summary>
    public override void OnBackButton()
    {
        if (m_data != null)
        {
            if (m_data.m_isOneButton && m_data.ConfirmAction != null)
            {
                m_data.ConfirmAction();
            }
            else if (m_data.CancelAction != null)
            {
                m_data.CancelAction();
            }
        }

        base.OnBackButton();
    }
}
