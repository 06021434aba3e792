/*
 * Static gate for input: a button press passes only while input is enabled, no screens are
 * loading, a short settle time has passed since loading ended, and the press spacing has elapsed.
 * Drag permission is a separate flag read through CanDrag.
 */
using UnityEngine;

public static class GestureController
{
	const float k_buttonPressDeltaTime = 0.25f;
	const float k_nextFrameTime = 0.06f;
	
	static float m_nextButtonPress = k_buttonPressDeltaTime;
	static float m_nextFrameTimer = 0.0f;

	static bool m_inputIsEnabled = true;
	static bool m_dragIsEnabled = true;
	static bool m_waitingForScreens = false;

	public static void EnableInput(bool state) { m_inputIsEnabled = state; }
	public static void EnableDrag(bool state) { m_dragIsEnabled = state; }

	public static bool CanDrag { get { return m_dragIsEnabled; } }

	public static bool WaitingForScreens
	{
		get
		{
			return m_waitingForScreens;
		}

		set
		{
			if (m_waitingForScreens == true && value == false)
			{
				// Clearing the flag holds presses back for another 0.06 s of unscaled time.
				m_nextFrameTimer = Time.unscaledTime + k_nextFrameTime;
			}

			m_waitingForScreens = value;
		}
	}

	/// <summary>
	/// Each accepted press moves the next allowed time to now plus 0.25 s plus delay; at 10.0 s
	/// with delay 0.5 nothing passes before 10.75 s. allowMultitouch skips that wait but still
	/// resets it.
	/// </summary>
	public static bool CanPressButton(float delay = 0.0f, bool allowMultitouch = false)
	{
		if (m_inputIsEnabled == true && m_waitingForScreens == false && Time.unscaledTime >= m_nextFrameTimer)
		{
			if (Time.unscaledTime >= m_nextButtonPress || allowMultitouch == true)
			{
				m_nextButtonPress = Time.unscaledTime + k_buttonPressDeltaTime + delay;
				return true;
			}
		}

		return false;
	}
}
