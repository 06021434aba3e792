using System.Collections.Generic;
using QuaroLia;
using UnityEngine;

[System.Serializable]
public class CommentaryComment
{
	[Tooltip("Only used to display in the editor")]
	public ECommentId CommentId;
	public LocalisationKeysClass Title = null;

	public CommentaryWidgetStyle Style;

	public bool CanAppearOnFirstLap = true;
	public bool CanAppearOnFinalLap;
	/// <summary>
	/// Compared with &gt;= in PlayCommentary, so a comment never interrupts another of the same
	/// priority.
	/// </summary>
	public byte Priority = 128; // Can only play if a comment of equal or higher value isn't already playing
	public float Duration = 3; // How long it will appear on screen (at least) in seconds
	public List<LocalisationKeysClass> Messages = new List<LocalisationKeysClass>();	// Played in turn

	// Index of last line of the ones above that was played
	public sbyte LastLinePlayed = -1;
}

[System.Serializable]
public class DriverFeedback
{
	[Tooltip("Only used to display in the editor")]
	public EFeedbackId FeedbackId;
	public EFeedbackActionId FeedbackAction;
	/// <summary>
	/// Checked in DismissCurrentFeedback and AcceptCurrentFeedback to decide whether the feedback
	/// is blocked for the rest of the race.
	/// </summary>
	public EFeedbackReappearanceType Reappearance; // Does the message reappear and require acceptance
	public bool CanAppearOnFirstLap;
	public bool CanAppearOnFinalLap;

	public LocalisationKeysClass Message = null;

	public LocalisationKeysClass CancelButtonText = null;
	public LocalisationKeysClass ConfirmButtonText = null;

	[Tooltip("How long to show it before automatically dismissing")]
	public float Duration = 3.0f;

	/// <summary>
	/// Compared against the driver's feedback timer, which is reset each time feedback plays, so it
	/// blocks only an immediate repeat of the same id.
	/// </summary>
	[Tooltip("How long to wait before showing the same feedback again")]
	public float Interval = 7.0f;
}
