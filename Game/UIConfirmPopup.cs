/*
 * Supplies the concrete confirm popup and the data that sets it up. By default the popup has OK
 * and Cancel labels, two buttons, and a close button that acts as cancel; it does not close on
 * connection changes. Four constructors cover each mix of localisation key and plain string for
 * the title and body, and each stores the two optional callbacks. The setters change these
 * settings after construction, before the popup reads them.
 */
using UnityEngine;

public class UIConfirmPopup : UIConfirmPopup<UIConfirmPopup.Data>
{
    public class Data : ZalnoviaPopupData
    {
        public LocalisationKeys m_confirmButtonText = LocalisationKeys.GENERAL_BUTTON_OK;
        public LocalisationKeys m_cancelButtonText = LocalisationKeys.GENERAL_BUTTON_CANCEL;

        /// <summary>
        /// True hides both the cancel and close buttons and makes back run the confirm action.
        /// </summary>
        public bool m_isOneButton;
        /// <summary>
        /// True makes the popup close on any backend connection change.
        /// </summary>
        public bool m_closeIfNoConnection;
        public bool m_showCloseButton = true;
        /// <summary>
        /// True gives the close button the Cancel action type, and false gives it Close.
        /// </summary>
        public bool m_closeButtonTriggersCancel = true;

        /// <summary>
        /// Nullable: when left unset, the popup keeps its own BackAction.
        /// </summary>
        public BackActionType? m_backActionType;

        /// <summary>
        /// Run by Confirm, and by back in one-button mode. Either action may be null.
        /// </summary>
        public System.Action ConfirmAction;
        /// <summary>
        /// Run by Cancel, and by back when there are two buttons.
        /// </summary>
        public System.Action CancelAction;

        public Data(LocalisationKeys title,
                    LocalisationKeys body,
                    System.Action confirmAction = null,
                    System.Action cancelAction = null) : base(title, body)
        {
            this.ConfirmAction = confirmAction;
            this.CancelAction = cancelAction;
        }

        public Data(LocalisationKeys title,
                    string body,
                    System.Action confirmAction = null,
                    System.Action cancelAction = null) : base(title, body)
        {
            this.ConfirmAction = confirmAction;
            this.CancelAction = cancelAction;
        }

        public Data(string title,
                    LocalisationKeys body,
                    System.Action confirmAction = null,
                    System.Action cancelAction = null) : base(title, body)
        {
            this.ConfirmAction = confirmAction;
            this.CancelAction = cancelAction;
        }

        public Data(string title,
                    string body,
                    System.Action confirmAction = null,
                    System.Action cancelAction = null) : base(title, body)
        {
            this.ConfirmAction = confirmAction;
            this.CancelAction = cancelAction;
        }

        public void SetOneButton(bool isOneButton)
        {
            this.m_isOneButton = isOneButton;
        }

        public void SetConfirmationText(LocalisationKeys text)
        {
            this.m_confirmButtonText = text;
        }

        public void SetCancelText(LocalisationKeys text)
        {
            this.m_cancelButtonText = text;
        }

        public void ShowCloseButton(bool showCloseButton)
        {
            this.m_showCloseButton = showCloseButton;
        }

        public void SetCloseButtonTriggersCancel(bool triggersCancel)
        {
            m_closeButtonTriggersCancel = triggersCancel;
        }

        public void SetBackActionType(BackActionType backActionType)
        {
            m_backActionType = backActionType;
        }
    }
}
