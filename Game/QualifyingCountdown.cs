/*
 * Shows the end-of-qualifying countdown as text and as a progress bar. Update watches Game.Race: a
 * new race that is not the one already finished is set up with event subscriptions, and a race
 * that disappears is disposed. Server countdown messages set the whole-second value and the text,
 * and play a sound at 3 and below. Between messages, Update drains m_countdown by frame time to
 * animate the bar smoothly.
 */
using QuaroLia.Messages;
using UnityEngine;

public class QualifyingCountdown : MonoBehaviour
{
	[SerializeField]
	private ZalnoviaImage m_progressBar;

	[SerializeField]
	private ZalnoviaText m_timerSeconds;

	[SerializeField]
	private ZalnoviaTextPro m_timerSecondsPro;

	[SerializeField]
	private LocalisationKeysClass m_localisation;

	private float m_countdown;

	private int m_lastServerCountdown;

	private bool m_isRaceRunning;

	/// <summary>
	/// Race whose qualifying has finished, compared by reference, so Update won't set it up again
	/// while Game.Race still points at it.
	/// </summary>
	private object m_finishedRace;

	private void Update()
	{
		if (!m_isRaceRunning && Game.Race != null && !ReferenceEquals(Game.Race, m_finishedRace))
		{
			SetupRace();
		}
		else if (m_isRaceRunning && Game.Race == null)
		{
			DisposeRace();
		}
		// The bar animates only down to one second below the last server count. With count 5 it
		// runs while m_countdown is above 4, and 4.5 of a 10-second rule fills 0.45.
		if (m_isRaceRunning && m_progressBar != null && m_countdown > (float)(m_lastServerCountdown - 1))
		{
			m_progressBar.fillAmount = Mathf.Clamp01(m_countdown / F1GameRules.Rules.QualificationEndCountdown);
			m_countdown -= Time.deltaTime;
		}
	}

	private void OnQualifyFinishCountdown(QualifyingFinishCountdown msg)
	{
		// Only lower counts are accepted, so repeated or late messages are ignored. The first
		// count must fall below the rounded-up rule value set in SetupRace.
		if (msg.Count < m_lastServerCountdown)
		{
			m_lastServerCountdown = msg.Count;
			if (m_lastServerCountdown <= 3)
			{
				EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, SoundClipNames.MultiplayerCountdown);
			}
			UpdateText();
			// Snaps the bar back to the whole second the server reported.
			m_countdown = m_lastServerCountdown;
		}
	}

	private void UpdateText()
	{
		string text = string.Empty;
		// Without a localisation key, the number is followed by the localised "second" text;
		// otherwise the key is formatted with the number.
		text = ((m_localisation.Value == LocalisationKeys.NULL) ? (m_lastServerCountdown + Game.Localise(LocalisationKeys.GENERAL_TIME_SECOND)) : Game.Localise(m_localisation.Value, m_lastServerCountdown));
		if (m_timerSeconds != null)
		{
			m_timerSeconds.text = text;
		}
		if (m_timerSecondsPro != null)
		{
			m_timerSecondsPro.text = text;
		}
	}

	private void OnQualifyingFinished()
	{
		// Stored before disposing, so the next Update doesn't subscribe again to the same race.
		m_finishedRace = Game.Race;
		DisposeRace();
	}

	private void SetupRace()
	{
		m_isRaceRunning = true;
		m_countdown = F1GameRules.Rules.QualificationEndCountdown;
		m_lastServerCountdown = Mathf.CeilToInt(F1GameRules.Rules.QualificationEndCountdown);
		Game.Race.OnQualifyFinishCountdown += OnQualifyFinishCountdown;
		Game.Race.OnQualifyingFinished += OnQualifyingFinished;
	}

	private void DisposeRace()
	{
		m_isRaceRunning = false;
		m_countdown = F1GameRules.Rules.QualificationEndCountdown;
		// Clearing the count makes UpdateText show 0 after the race ends.
		m_lastServerCountdown = 0;
		UpdateText();
		if (m_progressBar != null)
		{
			m_progressBar.fillAmount = 0f;
		}
		if (Game.Race != null)
		{
			Game.Race.OnQualifyFinishCountdown -= OnQualifyFinishCountdown;
			Game.Race.OnQualifyingFinished -= OnQualifyingFinished;
		}
	}
}
