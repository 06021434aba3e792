/*
 * A popup as an asset: its image, title and content, the close settings, and for the Yes and No
 * buttons whether each is shown, whether it closes the popup, where it goes and its label.
 * FormatTitle and FormatContent leave the shared asset as it is: each makes a runtime copy with
 * Instantiate, writes the value formatted from args into the title or content, and returns that
 * copy. Chaining the two calls makes two copies.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "F1/UI/Popup")]
public class UIPopupSettings : ScriptableObject {

    [Header("Content")] 
    public Sprite Image;
    public LocalisedString Title = string.Empty;
    public LocalisedString Content = string.Empty;

    [Header("Close Button")]
    public bool ShowCloseButton = true;
    public bool DoesBackButtonBehaveAsNo = true;

    [Header("Yes Button")] 
    public bool ShowYesButton = true;
    public bool DoesYesButtonClose = true;
    public ScreenNames YesScreenToGoTo;
    public PopupNames YesPopupToShow;
    [Tooltip("If not provided, will default to localised: GENERAL_BUTTON_OK")]
    public LocalisedString YesButtonText = string.Empty;

    [Header("No Button")]
    public bool ShowNoButton;
    public bool DoesNoButtonClose = true;
    public ScreenNames NoScreenToGoTo;
    public PopupNames NoPopupToShow;
    [Tooltip("If not provided, will default to localised: GENERAL_BUTTON_CANCEL")]
    public LocalisedString NoButtonText = string.Empty;

    public UIPopupSettings FormatTitle(params string[] args)
    {
        var instance = Instantiate(this);
        // GetValue's result is written back into the LocalisedString field of the copy only.
        instance.Title = instance.Title.GetValue(args);

        return instance;
    }

    public UIPopupSettings FormatContent(params string[] args)
    {
        var instance = Instantiate(this);
        instance.Content = instance.Content.GetValue(args);

        return instance;
    }
}
