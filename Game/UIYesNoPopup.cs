/*
 * A general confirm popup driven by a YesNoConfig. The static Show methods build a config from
 * text, an image or UIPopupSettings, then raise an open-popup event that carries it.
 * RefreshContent copies the config onto the labels, buttons and image and stores it. PressYes,
 * PressNo and the back button later read that stored config to decide on closing and on which
 * callback to run. Show also lifts the popup's sorting so it draws above other popups.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

// ReSharper disable once CheckNamespace
public class UIYesNoPopup : ZalnoviaScreenBase
{
    /// <summary>
    /// The first constructor always makes a visible button; the second lets callers hide it. A
    /// default ButtonConfig has IsVisible and DoesClose false and no Callback, so a button left
    /// unset is hidden, and pressing it neither closes the popup nor calls anything.
    /// </summary>
    public struct ButtonConfig
    {
        public bool IsVisible;
        public bool DoesClose;
        public Action Callback;
        public string Text;

        public ButtonConfig(string text, Action callback, bool doesClose = true)
        {
            IsVisible = true;
            DoesClose = doesClose;
            Text = text;
            Callback = callback;
        }

        public ButtonConfig(bool isVisible, string text, Action callback = null, bool doesClose = true)
        {
            IsVisible = isVisible;
            DoesClose = doesClose;
            Text = text;
            Callback = callback;
        }
    }

    public struct YesNoConfig
    {
        public string Title;
        public string Text;
        public bool ShowCloseButton;
        public bool DoesBackButtonBehaveAsNo;
        public Sprite Image;
        public ButtonConfig NoButton;
        public ButtonConfig YesButton;
    }

    [SerializeField] private ZalnoviaTextPro m_headerLabel = null;
    [SerializeField] private ZalnoviaTextPro m_textLabel = null;
    [SerializeField] private GameObject m_closeButton = null;
    [SerializeField] private UIButtonSpawner m_yesButton = null;
    [SerializeField] private UIButtonSpawner m_noButton = null;
    [SerializeField, Header("Image")] private GameObject m_ImageParent = null;
    [SerializeField] private ZalnoviaImage m_Image = null;

    /// <summary>
    /// Stays the default struct until a non-null payload arrives. Until then, presses neither close
    /// the popup nor run callbacks.
    /// </summary>
    private YesNoConfig currentConfig;

    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);

        // A null payload keeps the previous config and the labels already on screen.
        if(payload == null)
        {
            return;
        }

        currentConfig = (YesNoConfig)payload;
        m_headerLabel.text = currentConfig.Title;
        m_textLabel.text = currentConfig.Text;
        m_closeButton.SetActive(currentConfig.ShowCloseButton);

        m_yesButton.gameObject.SetActive(currentConfig.YesButton.IsVisible);
        m_yesButton.text = currentConfig.YesButton.Text;
        
        m_noButton.gameObject.SetActive(currentConfig.NoButton.IsVisible);
        m_noButton.text = currentConfig.NoButton.Text;

        // A null Image hides the image block. The sprite is still assigned, which clears any
        // sprite left from an earlier popup.
        m_ImageParent.SetActive(currentConfig.Image != null);
        m_Image.sprite = currentConfig.Image;
    }

    public override void OnBackButton()
    {
        base.OnBackButton();

        // Back reaches PressNo only when a close button is shown or No closes. PressNo decides
        // closing from NoButton.DoesClose alone, so with a close button and DoesClose false, back
        // runs just the No callback.
        if(currentConfig.DoesBackButtonBehaveAsNo)
        {
            if(currentConfig.ShowCloseButton || currentConfig.NoButton.DoesClose)
            {
                PressNo();
            }
        }
    }

    public void PressYes()
    {
        if(currentConfig.YesButton.DoesClose)
        {
            Close();
        }

        if(currentConfig.YesButton.Callback != null) currentConfig.YesButton.Callback();
    }

    public void PressNo()
    {
        if(currentConfig.NoButton.DoesClose)
        {
            Close();
        }

        if(currentConfig.NoButton.Callback != null) currentConfig.NoButton.Callback();
    }
    
    public static void ShowConfirm(string title, string text, Action onConfirm = null)
    {
        ShowConfirm(title, text, ZalnoviaText.Localise(LocalisationKeys.GENERAL_BUTTON_OK), onConfirm);
    }

    /// <summary>
    /// NoButton stays default here, so it is hidden. Back then reaches PressNo, which neither
    /// closes nor calls anything, so closing is left to the close button.
    /// </summary>
    public static void ShowConfirm(string title, string text, string confirmText, Action onConfirm = null)
    {
        Show(new YesNoConfig
        {
            Title = title,
            Text = text,
            YesButton = new ButtonConfig(confirmText, onConfirm, true),
            ShowCloseButton = true,
            DoesBackButtonBehaveAsNo = true
        });
    }

    public static void ShowConfirmWithImage(string title, string text, Sprite image, Action onConfirm = null)
    {
        ShowConfirmWithImage(title, text, image, ZalnoviaText.Localise(LocalisationKeys.GENERAL_BUTTON_OK), onConfirm);
    }

    public static void ShowConfirmWithImage(string title, string text, Sprite image, string confirmText, Action onConfirm = null)
    {
        Show(new YesNoConfig
        {
            Title = title,
            Text = text,
            Image = image,
            YesButton = new ButtonConfig(confirmText, onConfirm, true),
            ShowCloseButton = true,
            DoesBackButtonBehaveAsNo = true
        });
    }

    public static void Show(UIPopupSettings settings, Action onYes = null, Action onNo = null)
    {
        var conf = new YesNoConfig
        {
            Title = settings.Title,
            Text = settings.Content,
            Image = settings.Image,
            ShowCloseButton = settings.ShowCloseButton,
            DoesBackButtonBehaveAsNo = settings.DoesBackButtonBehaveAsNo,
        };

        string yesButtonText = settings.YesButtonText;
        // Null or empty text falls back to the localised OK label; the No button below falls back
        // to Cancel.
        if(string.IsNullOrEmpty(yesButtonText))
        {
            yesButtonText = ZalnoviaText.Localise(LocalisationKeys.GENERAL_BUTTON_OK);
        }
        // Runs onYes, then the screen change, then the popup open, in that order. Each step is
        // skipped when its value is null or None.
        Action yesCallback = () =>
        {
            onYes?.Invoke();
            if(settings.YesScreenToGoTo != ScreenNames.None)
            {
                ZalnoviaScreenManager.GoToScreen(settings.YesScreenToGoTo);
            }
            if(settings.YesPopupToShow != PopupNames.None)
            {
                ZalnoviaScreenManager.OpenPopup(settings.YesPopupToShow);
            }
        };
        // Visibility and closing come from the settings, unlike ShowConfirm, where Yes is always
        // visible and always closes.
        conf.YesButton = new ButtonConfig(settings.ShowYesButton, yesButtonText, yesCallback, settings.DoesYesButtonClose);

        string noButtonText = settings.NoButtonText;
        if(string.IsNullOrEmpty(noButtonText))
        {
            noButtonText = ZalnoviaText.Localise(LocalisationKeys.GENERAL_BUTTON_CANCEL);
        }
        Action noCallback = () =>
        {
            onNo?.Invoke();
            if(settings.NoScreenToGoTo != ScreenNames.None)
            {
                ZalnoviaScreenManager.GoToScreen(settings.NoScreenToGoTo);
            }
            if(settings.NoPopupToShow != PopupNames.None)
            {
                ZalnoviaScreenManager.OpenPopup(settings.NoPopupToShow);
            }
        };
        conf.NoButton = new ButtonConfig(settings.ShowNoButton, noButtonText, noCallback, settings.DoesNoButtonClose);

        Show(conf);
    }

    public static void Show(YesNoConfig config)
    {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, new object[] { PopupNames.YesNoPopup, config });

        // If the popup is not open after the event, this returns null and the sorting stays as it
        // is.
        ZalnoviaScreenBase yesNoPopup = Game.ScreenManager.GetPopupIfOpen(PopupNames.YesNoPopup);
        if(yesNoPopup != null)
        {
            // Ensure we are on top of other popups.
            yesNoPopup.SetSortingOver(1000);
        }
    }

    public static void Hide()
    {
        // Hide goes through the event router too, so callers need no reference to the popup
        // instance.
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ClosePopup, PopupNames.YesNoPopup);
    }
}
