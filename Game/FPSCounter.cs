/*
 * Tracks frames per second on the object's TextMesh and MeshRenderer, and toggles its visibility
 * through the renderer.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{
	private TextMesh       m_textMesh;
	private MeshRenderer   m_renderer;
	private float          m_timeUntilUpdate;
	private int            m_updateCount;
	private int            m_previousFPS;
	public  int            MinFPS;
	public int MinSinceLastReset;
	public int MaxSinceLastReset;

	/// <summary>
	/// Visibility is the MeshRenderer's enabled flag, so this works only after Awake has cached the
	/// renderer.
	/// </summary>
	public bool IsShowing { get { return m_renderer.enabled; } set { m_renderer.enabled = value; } }

	void Awake()
	{
		m_textMesh = GetComponent<TextMesh>();
		m_renderer = GetComponent<MeshRenderer>();

		m_timeUntilUpdate = 1.0f;

		// A zero left in the inspector is replaced with 58.
		if (MinFPS == 0)
			MinFPS = 58;
	}

	public void Reset()
	{
		MinSinceLastReset = MaxSinceLastReset = 0;
	}

	void Update()
	{
		// Uses unscaled time, so pausing or slowing Time.timeScale does not change the result. For
		// example, a delta of 0.02 s gives 1 / 0.02 = 50.
		m_previousFPS = Mathf.RoundToInt(1.0f / Time.unscaledDeltaTime);
	}
}
