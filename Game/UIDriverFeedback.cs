/*
 * Shows one driver's feedback message, with confirm and cancel buttons, for the local player car
 * at DriverIndex. DisplayFeedback stores the line and fills the labels. Confirm or Cancel then
 * routes the answer with the driver index and feedback action, and both clear the line and hide
 * the widget.
 */
using UnityEngine;
using QuaroLia;

public class UIDriverFeedback : MonoBehaviour
{
    [SerializeField]
    ZalnoviaText m_driverName;
    [SerializeField]
    ZalnoviaText m_text;
    [SerializeField]
    ZalnoviaButton m_cancelButton;
    [SerializeField]
    ZalnoviaButton m_actionButton;
    [SerializeField]
    UIAnimatorToggle m_animatorToggle;
    public int DriverIndex;
    private DriverFeedback m_line;

    /// <summary>
    /// IsVisible follows the animator toggle, while HasLine follows the stored line. Hide alone
    /// leaves the line in place; EndFeedback clears both.
    /// </summary>
    public bool IsVisible => m_animatorToggle.IsVisible;

    public bool HasLine => m_line != null;

    /// <summary>
    /// Only fills the labels; showing the widget is left to Show. GetComponentInChildren is passed
    /// true, so the labels are found even on inactive buttons. Track-limits feedback hides the
    /// cancel button, leaving confirm as the only choice.
    /// </summary>
    public void DisplayFeedback(DriverFeedback playingLine)
    {
        m_line = playingLine;

        m_text.text = Game.Localise(m_line.Message.Value);
        m_driverName.text = Game.Race.Cars.GetLocalPlayerCar(DriverIndex).DriverName3Letter;

        m_cancelButton.GetComponentInChildren<ZalnoviaText>(true).text = Game.Localise(m_line.CancelButtonText.Value);
        m_actionButton.GetComponentInChildren<ZalnoviaText>(true).text = Game.Localise(m_line.ConfirmButtonText.Value);

        m_cancelButton.gameObject.SetActive(playingLine.FeedbackAction != EFeedbackActionId.TrackLimitsFeedback);
    }

    public void Confirm() {
        if (m_line != null)
        {
            EventRouter.Global.RouteEvent(MultiplayerEventCode.AcceptDriverFeedback, new object[] { DriverIndex, m_line.FeedbackAction });
            EndFeedback();
        }
        else
        {
            Debug.LogError($"Trying to Confirm driver feedback when there's no line visible (Driver {DriverIndex}");
        }
    }
    public void Cancel()
    {
        if (m_line != null)
        {
            EventRouter.Global.RouteEvent(MultiplayerEventCode.IgnoreDriverFeedback, new object[] { DriverIndex, m_line.FeedbackAction });
            EndFeedback();
        }
        else
        {
            Debug.LogError($"Trying to Cancel driver feedback when there's no line visible (Driver {DriverIndex}");
        }
    }

    public void EndFeedback()
    {
        m_line = null;
        Hide();
    }

    public void Hide()
    {
        m_animatorToggle.Hide();
    }

    public void Show()
    {
        m_animatorToggle.Show();
    }
}
