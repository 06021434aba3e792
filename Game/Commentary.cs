/*
 * Drives the two local drivers' feedback prompts and the live race commentary, sending show and
 * hide requests through the global EventRouter. PlayFeedback finds a feedback definition, passes
 * it through the CanPlayFeedback gates, then PlayFeedbackLine records it as the driver's current
 * feedback. Update advances the per-driver and commentary timers and stops anything that has
 * outlived its Duration. Dismiss and accept calls add feedback ids to a per-driver do-not-play
 * list according to each feedback's Reappearance setting, and StartRace must run first because it
 * creates that list for drivers 0 and 1.
 */
using QuaroLia;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Commentary : MonoBehaviour
{
    // Timers
    float TimerFeedback1;
    /// <summary>
    /// Seconds since the feedback for that driver was last started, advanced every frame in Update
    /// outside RaceMode.None.
    /// </summary>
    float TimerFeedback2;
    float TimerCommentary;

    // Feedback
    DriverFeedback Driver1CurrentFeedback;
    DriverFeedback Driver2CurrentFeedback;
    /// <summary>
    /// Previous holds whatever was current before the last SetFeedback, which after a
    /// StopCurrentFeedback is the feedback just cleared.
    /// </summary>
    DriverFeedback Driver1PreviousFeedback;
    DriverFeedback Driver2PreviousFeedback;

    [Tooltip("Show the Low Tyres feedback when below this threshold")]
    [Range(0, 1)]
    public float TyreFeedbackThreshold = 0.20f;

    [Header("Driver Feedback")]
    public List<DriverFeedback> Feedback = new List<DriverFeedback>();

    [Header("Live Commentary")]
    public List<CommentaryComment> Comments = new List<CommentaryComment>();

    /// <summary>
    /// Keyed by driver index, holding feedback ids that will not play again for that driver until
    /// StartRace rebuilds it.
    /// </summary>
    private Dictionary<int, List<EFeedbackId>> feedbacksToNotPlay = new Dictionary<int, List<EFeedbackId>>();

    DriverFeedback GetFeedbackById(EFeedbackId id)
    {
        DriverFeedback result = null;
        // Iterating backwards we will get the last defined value with this id should we need overrides
        for (var i = Feedback.Count - 1; i >= 0; --i)
        {
            // Entries whose message value is zero count as undefined and are skipped, so an empty
            // later entry does not hide an earlier one.
            if (Feedback[i].FeedbackId == id && (int)Feedback[i].Message.Value != 0)
            {
                result = Feedback[i];
                break;
            }
        }

        return result;
    }

    public DriverFeedback CurrentFeedback(int driverIndex)
    {
        // Any index other than 0 is treated as the second driver.
        return driverIndex == 0 ? Driver1CurrentFeedback : Driver2CurrentFeedback;
    }

    public CommentaryComment CurrentComment { get; private set; }

    public void SetFeedback(int driverIndex, DriverFeedback feedback)
    {
        if (driverIndex == 0)
        {
            Driver1PreviousFeedback = Driver1CurrentFeedback;
            Driver1CurrentFeedback = feedback;
        }
        else
        {
            Driver2PreviousFeedback = Driver2CurrentFeedback;
            Driver2CurrentFeedback = feedback;
        }
    }

    public void Awake()
    {
        // Runs the tyre check whenever a pit stop tyre choice is confirmed.
        m_pitStopTypesSelectedListener = EventRouter.Global.Subscribe( HideFeedbackIfTyresSelected, MultiplayerEventCode.ConfirmPitStopTyre );
    }

	public void StartRace()
	{
		// Initialise dictionary.
		feedbacksToNotPlay.Clear();
		// Only indices 0 and 1 exist after this; the RainIn handling and the dismiss and accept
		// paths index the dictionary directly and throw KeyNotFoundException for any other key.
		feedbacksToNotPlay[0] = new List<EFeedbackId>();
		feedbacksToNotPlay[1] = new List<EFeedbackId>();

		Driver1CurrentFeedback = null;
		Driver2CurrentFeedback = null;
	}

	/// 
    /// Public Functions
	/// 
    public void PlayFeedback(EFeedbackId feedbackId, int driverIndex)
    {
        var feedback = GetFeedbackById(feedbackId);
        // An id with no usable definition is logged and dropped; a defined one must pass
        // CanPlayFeedback before PlayFeedbackLine looks it up again.
        if (feedback != null && !CanPlayFeedback(feedback, driverIndex))
            return;

        if (feedback == null)
        {
            Debug.LogFormat("Ignoring feedback {0} as it has not been defined", feedbackId);
            return;
        }

        PlayFeedbackLine(driverIndex, feedbackId);
    }

    private void HideFeedbackIfTyresSelected()
    {
        for ( int driver = 0; driver < 2; ++driver )
        {
            ClientCar car = Game.Race.Cars.GetLocalPlayerCar( driver );
            var currentFeedback = CurrentFeedback( driver );

			// Acts only once a next pit tyre has been chosen: any pit-now prompt is dismissed, and
			// a low tyres prompt only when wet tyres were chosen; dismissing may also bar it from
			// playing again.
			if (car != null && car.NextPitTyres != ETyreType.Invalid && currentFeedback != null)
			{
				if (currentFeedback.FeedbackId == EFeedbackId.PitNow ||
					currentFeedback.FeedbackId == EFeedbackId.PitNowTyres ||
					currentFeedback.FeedbackId == EFeedbackId.PitNowMisc)
				{
					DismissCurrentFeedback(driver);
				}
				else if (currentFeedback.FeedbackId == EFeedbackId.TyresLow)
				{
					if (car.NextPitTyres == ETyreType.Wet)
					{
						DismissCurrentFeedback(driver);
					}
				}
			}
		}

    }

    /// 
    /// Show Feedback
    /// 

    private bool CanPlayFeedback(DriverFeedback feedback, int driverIndex)
    {
        // The gates are race mode, the race screen being shown, race time of at least 10, the
        // do-not-play list, then the car's state and lap conditions; any failure rejects the
        // feedback without logging.
        if (Game.RaceMode != RaceMode.Race)
            return false;
        
        if (Game.ScreenManager?.CurrentScreen?.ScreenName != ScreenNames.RaceScreen)
            return false;
        
        if (Game.Race.RaceTime < 10)
            return false;

        var feedbackId = feedback.FeedbackId;

        if (feedbacksToNotPlay.ContainsKey(driverIndex) && feedbacksToNotPlay[driverIndex].Contains(feedbackId))
            return false;

        if (!feedbacksToNotPlay.ContainsKey(driverIndex))
        {
            Debug.LogErrorFormat("CanPlayFeedback :: Invalid driver index {0}", driverIndex);
        }

        // Used without a null check, so a local player car must exist for this driver index.
        var car = Game.Race.Cars.GetLocalPlayerCar(driverIndex);

        // If driver retires or finishes no more feedback
        if (car.Retired || car.FinishedRace)
            return false;

        // If we're already displaying feedback don't display this one
        if (driverIndex == 0 && Driver1CurrentFeedback != null ||
            driverIndex == 1 && Driver2CurrentFeedback != null)
        {
            return false;
        }

        // Can't start coaching yet if we're on the first lap
        if (!feedback.CanAppearOnFirstLap && car.CurrentLap == 0)
            return false;

        // If this is the final lap and the feedback doesn't want to play
        if (!feedback.CanAppearOnFinalLap && Game.Race.IsFinalLap)
            return false;

        return true;
    }

    protected void PlayFeedbackLine(int driverIndex, EFeedbackId feedbackId)
    {

        var feedback = GetFeedbackById(feedbackId);

        //Never play the same feedback twice in a row
        var previousFeedback = (driverIndex == 0 ? Driver1PreviousFeedback : Driver2PreviousFeedback);
        // TimerFeedback counts from when the previous feedback started, not when it ended: with
        // Interval 7, the same id requested 5 seconds after that start is dropped, while one at 8
        // seconds plays.
        if (previousFeedback != null && previousFeedback.FeedbackId == feedbackId)
        {
            var remainingInterval = driverIndex == 0 ? TimerFeedback1 : TimerFeedback2;
            if (remainingInterval <= previousFeedback.Interval)
                return;
        }

        //Reset interval timers and do not display anything during this interval
        if (driverIndex == 0)
        {
            // The timer resets before the null and Duration checks, so even a feedback that is
            // then not shown restarts the interval.
            TimerFeedback1 = 0f;
        }
        else if (driverIndex == 1)
        {
            TimerFeedback2 = 0f;
        }
        else
        {
            throw new ArgumentException("Invalid driver index " + driverIndex);
        }

        if (feedback == null)
        {
            Debug.LogErrorFormat("Couldn't find feedback {0}", feedbackId);
            return;
        }
        
        // A Duration of zero or less means the feedback is never shown and never becomes current.
        if (feedback.Duration <= 0)
        {
            return;
        }

        SetFeedback(driverIndex, feedback);

		// Add the applicable feedbacks to the don't play list
		if (feedbackId == EFeedbackId.RainIn)
		{
			// Once rain has been announced, the smoothness and posture prompts are barred for that
			// driver until StartRace clears the list.
			feedbacksToNotPlay[driverIndex].Add(EFeedbackId.Smoothness);
			feedbacksToNotPlay[driverIndex].Add(EFeedbackId.PackagePosture);
		}

		// Filter out certain feedbacks if it's current pitting at this moment.
		var car = Game.Race.Cars.GetLocalPlayerCar(driverIndex);
		// These returns come after SetFeedback, so the filtered prompt is still current and blocks
		// other feedback until UpdateFeedback times it out, though no show event is routed.
		if (car.PittingThisLap)
		{
			if (feedbackId == EFeedbackId.PitNow || feedbackId == EFeedbackId.PitNowTyres || feedbackId == EFeedbackId.PitNowMisc)
			{
				return;
			}
			else if (feedbackId == EFeedbackId.TyresLow && car.NextPitTyres == ETyreType.Wet)
			{
				return;
			}
		}

		EventRouter.Global.RouteEvent(MultiplayerEventCode.ShowDriverFeedback, new object[] { feedback, driverIndex });
    }

	// If a feedback does not reappear, we add it to a do not play list.
	// If it requires acceptance to dismiss, we also add it to the do not play list.
	// If it requires rejection to dismiss, we add it to do not play list only if the player rejects and the feedback duration elapses.
	public void DismissCurrentFeedback( int driverIndex )
	{
		var feedback = CurrentFeedback(driverIndex);
		if (feedback == null)
		{
			Debug.LogError( string.Format( "Trying to dismiss feedback for driver {0} but there is none active", driverIndex ) );
			return;
		}

		// CanAppear and MustReject ids are barred after a dismissal, while a MustAccept id can be
		// offered again later.
		if ( feedback.Reappearance == EFeedbackReappearanceType.CanAppear || feedback.Reappearance == EFeedbackReappearanceType.MustReject )
		{
			feedbacksToNotPlay[driverIndex].Add(feedback.FeedbackId);
		}

		StopCurrentFeedback(driverIndex);
    }

	// If user chooses to accept either Slick or Wet recommmendations, put them in do not play list as 
	// they have an effect on the pit strategy.
	// If the feedback reappears but doesn't require acceptance, also add it to the do not play list
	public void AcceptCurrentFeedback( int driverIndex )
    {
        var feedback = CurrentFeedback(driverIndex);
        if (feedback == null)
        {
            Debug.LogError( string.Format( "Trying to accept feedback for driver {0} but there is none active", driverIndex ) );
            return;
        }

        // Acceptance bars CanAppear and MustAccept ids, so a CanAppear feedback is barred
        // whichever way it closes and a MustReject one can return.
        if (feedback.Reappearance == EFeedbackReappearanceType.CanAppear || feedback.Reappearance == EFeedbackReappearanceType.MustAccept )
        {
            feedbacksToNotPlay[driverIndex].Add(feedback.FeedbackId);
        }

        StopCurrentFeedback(driverIndex);
    }

    public void StopCurrentFeedback(int driverIndex)
    {
        // Clearing through SetFeedback moves the stopped feedback into the previous slot read by
        // the repeat guard.
        SetFeedback(driverIndex, null);
        EventRouter.Global.RouteEvent(MultiplayerEventCode.EndDriverFeedback, driverIndex);
    }

    /// 
    /// Show Commentary
    /// 

    public void PlayCommentary(ECommentId commentId, params string[] strings)
    {
        // Only RaceMode.Race allows commentary. The search runs from the end so later entries with
        // the same id override earlier ones, skipping entries without messages; if the current
        // comment's priority is equal or higher, it stops and nothing plays.
        var commentIndex = -1;
        int lineIndex = -1;

        if (Game.RaceMode != RaceMode.Race)
            return;
    
        for (int i = Comments.Count - 1; i >= 0; i--)
        {
            var commentTrial = Comments[i];
            if (commentTrial.CommentId != commentId)
                continue;

            if (commentTrial.Messages.Count == 0)
                continue;

            // If something of equal or higher priority is playing we should leave it
            if (CurrentComment != null && CurrentComment.Priority >= commentTrial.Priority)
                break;

            if (++commentTrial.LastLinePlayed == commentTrial.Messages.Count)
                commentTrial.LastLinePlayed = 0;

            lineIndex = commentTrial.LastLinePlayed;

            commentIndex = i;
            break;
        }

        if (commentIndex >= 0 && lineIndex >= 0)
            PlayCommentaryLine(commentIndex, lineIndex, strings);
    }

    protected void PlayCommentaryLine(int commentIndex, int lineIndex, params string[] strings)
    {
        CommentaryComment comment = Comments[commentIndex];
        if (comment == null)
        {
            Debug.LogFormat("Ignoring comment {0} as it has not been defined", commentIndex);
            return;
        }

        // Resetting the timer here lets Update stop the comment once its Duration is exceeded.
        CurrentComment = comment;
        TimerCommentary = 0f;

        string text;
        if (strings == null || strings.Length == 0)
        {
            text = Game.Localise(comment.Messages[lineIndex].Value);
        }
        else
        {
            try
            {
                // If formatting with the supplied strings fails, the error is logged with the
                // arguments and the line is localised unformatted instead.
                text = Game.Localise(comment.Messages[lineIndex].Value, strings);
            }
            catch (System.FormatException e)
            {
                string allstring = string.Empty;
                foreach (string s in strings)
                {
                    allstring += s + ", ";
                }

                Debug.LogErrorFormat("FormatException ({0}) when insert strings into \"{1}\" {2}", e.Message, comment.Messages[lineIndex], allstring);

                text = Game.Localise(comment.Messages[lineIndex].Value);
            }
        }

        EventRouter.Global.RouteEvent(MultiplayerEventCode.ShowCommentary, new object[]{ CurrentComment, text });
    }

    public void StopCurrentCommentary()
    {
        CurrentComment = null;
        EventRouter.Global.RouteEvent(MultiplayerEventCode.HideCommentary);
    }

    private void Update()
    {
        // Nothing advances or expires while RaceMode is None.
        if (Game.RaceMode == RaceMode.None)
            return;

        //Update timers
        TimerFeedback1 += Time.deltaTime;
        TimerFeedback2 += Time.deltaTime;
        TimerCommentary += Time.deltaTime;

        //Update feedback
        UpdateFeedback(0);
        UpdateFeedback(1);

        //Update commentary
        if (CurrentComment != null && TimerCommentary > CurrentComment.Duration)
        {
            StopCurrentCommentary();
        }
    }

    private void UpdateFeedback(int driver)
    {
        // A feedback stops once its timer exceeds Duration; before that, a posture prompt also
        // stops as soon as the driving style is no longer Normal, and a smoothness prompt as soon
        // as it is no longer Rough.
        var feedback = driver == 0 ? Driver1CurrentFeedback : Driver2CurrentFeedback;
        var timer = driver == 0 ? TimerFeedback1 : TimerFeedback2;

        if (feedback != null)
        {
            if (timer > feedback.Duration)
            {
                StopCurrentFeedback(driver);
            }
            else if (feedback.FeedbackId == EFeedbackId.PackagePosture)
            {
                var car = Game.Race.Cars.GetLocalPlayerCar(driver);
                if (car != null && car.DrivingStyle != EDrivingStyle.Normal)
                    StopCurrentFeedback(driver);
            }
            else if(feedback.FeedbackId == EFeedbackId.Smoothness)
            {
                var car = Game.Race.Cars.GetLocalPlayerCar(driver);
                if (car != null && car.DrivingStyle != EDrivingStyle.Rough)
                    StopCurrentFeedback(driver);
            }
        }
    }

	RouterSubscription m_pitStopTypesSelectedListener = null;
}
