/*
 * Forwards an animation event to the customisation screen's RandomizeColoursAnimFinished, only
 * when m_shouldFireEvent is set.
 */
using UnityEngine;

public class FTUELiveryColourAnimHelper : MonoBehaviour
{
	[SerializeField]
	private bool					m_shouldFireEvent			= false;
    [SerializeField]
	private UICarCustomisationScreen m_carCustomisationScreen	= null;



	public void FireAnimationCompleteEvent()
	{
		if (!m_shouldFireEvent)
			return;

		m_carCustomisationScreen.RandomizeColoursAnimFinished();
	}
}
