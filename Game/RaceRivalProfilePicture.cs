/*
 * Copies the rival's profile picture onto an image on the same object, found on the first refresh.
 */
using UnityEngine;

public class RaceRivalProfilePicture : RaceRivalBase
{
	private ZalnoviaImage m_image;

	protected override void UpdateInfo()
	{
		if (m_image == null)
		{
			m_image = GetComponent<ZalnoviaImage>();
		}
		if (m_image != null)
		{
			m_image.sprite = Game.Get.RivalProfile.ProfilePic;
		}
	}
}
