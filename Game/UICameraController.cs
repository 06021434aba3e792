/*
 * Publishes the attached camera as the static UI camera on Awake. Each frame it disables its audio
 * listener whenever a race-car follow target instance exists.
 */
using UnityEngine;

/// <summary>
/// The main UI camera and audiolistener
/// </summary>
public class UICameraController : MonoBehaviour
{
	public static bool HasInstance
	{
		get;
		protected set;
	}

	public static Camera Camera
	{
		get;
		protected set;
	}

	private AudioListener m_audioListener;

	private void Awake()
	{
		HasInstance = true;
		Camera = GetComponent<Camera>();
		m_audioListener = GetComponent<AudioListener>();
	}

	private void Update()
	{
		if (m_audioListener != null)
		{
			m_audioListener.enabled = !RaceCarFollowTarget.HasInstance;
		}
	}
}
