/*
 * Shows a commentary banner. Display reveals the widget through its animator toggle, writes the
 * localised title and the given body text, and tints the background by the comment's style. Hide
 * plays the hide animation and sets the tint back to the neutral color.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UICommentary : MonoBehaviour
{
    [SerializeField]
    ZalnoviaTextPro m_title;
    [SerializeField]
    ZalnoviaTextPro m_bodyText;
    [SerializeField]
    UIAnimatorToggle m_animatorToggle;
    [SerializeField]
    ZalnoviaImage m_background;
    [SerializeField]
    Color m_neutralColor;
    [SerializeField]
    Color m_positiveColor;
    [SerializeField]
    Color m_negativeColor;
    [SerializeField]
    Color m_pbSectorColor;
    [SerializeField]
    Color m_safetyInColor;
    [SerializeField]
    Color m_safetyOutColor;
    [SerializeField]
    Color m_finalLapColor;

    /// <summary>
    /// The title is localised from the comment's Title value, but the text argument is used as
    /// given. Both pass through FormatString, which returns its input unchanged.
    /// </summary>
    public void Display(CommentaryComment comment, string text)
    {
        Show();
        m_title.text = FormatString(Game.Localise(comment.Title.Value));
        m_bodyText.text = FormatString(text);

        applyStyle(comment.Style);
    }

    /// <summary>
    /// Maps each of the seven styles to its inspector color. Any other value throws
    /// ArgumentOutOfRangeException before the background is touched.
    /// </summary>
    void applyStyle(CommentaryWidgetStyle style)
    {
        Color newColor;
        switch(style)
        {
            case CommentaryWidgetStyle.Neutral:
                newColor = m_neutralColor;
                break;
            case CommentaryWidgetStyle.Positive:
                newColor = m_positiveColor;
                break;
            case CommentaryWidgetStyle.Negative:
                newColor = m_negativeColor;
                break;
            case CommentaryWidgetStyle.PBSector:
                newColor = m_pbSectorColor;
                break;
            case CommentaryWidgetStyle.SafetyIn:
                newColor = m_safetyInColor;
                break;
            case CommentaryWidgetStyle.SafetyOut:
                newColor = m_safetyOutColor;
                break;
            case CommentaryWidgetStyle.FinalLap:
                newColor = m_finalLapColor;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        m_background.color = newColor;
    }

    string FormatString(string text)
    {
        return text;
    }

    public void Show()
    {
        m_animatorToggle.Show();
    }

    /// <summary>
    /// The tint goes back to neutral as the widget hides. Display applies the comment's style again
    /// on every call.
    /// </summary>
    public void Hide()
    {
        m_animatorToggle.Hide();
        applyStyle(CommentaryWidgetStyle.Neutral);
    }
}
