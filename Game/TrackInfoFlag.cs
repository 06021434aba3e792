/*
 * Shows the current track's country flag on this object's image, fetching the image component on
 * first update.
 */
using UnityEngine.UI;
using TMPro;

public class TrackInfoFlag : TrackInfoBase
{
	private ZalnoviaImage	m_image;

	public TrackInfoFlag()
	{
	}

	protected override void UpdateTrackInfo()
	{
		if (m_image == null)
		{
			m_image = GetComponent<ZalnoviaImage>();
		}

		m_image.sprite = RaceManager.TrackData.CountryFlag;
	}
}
