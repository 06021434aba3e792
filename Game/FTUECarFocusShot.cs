/*
 * Frames the first two local player cars together. FocusOnCars loads both drivers' card icons and
 * resets their image holders. Update keeps the rig at the cars' midpoint plus an offset, facing
 * their average heading, with each driver canvas placed on its car. The driver image holders are
 * switched on once the camera animation has played past a set fraction.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public partial class FTUECarFocusShot : MonoBehaviour
{	
	public Cinemachine.CinemachineVirtualCamera m_camera;

	[SerializeField] private UILootCard m_cardPrefab;

	[SerializeField] private Canvas m_driver1Canvas;
	[SerializeField] private Transform m_driver1Parent;
	[SerializeField] private Canvas m_driver2Canvas;
	[SerializeField] private Transform m_driver2Parent;

	[SerializeField] private ZalnoviaImage m_driver1Image;
	[SerializeField] private ZalnoviaImage m_driver2Image;
	[SerializeField] private Animator m_cameraAnimator;
	/// <summary>
	/// This is compared with normalizedTime of the camera animator's base layer, where 1 is one
	/// full pass of the state; 0.5 shows the profiles halfway through.
	/// </summary>
	[SerializeField, Range(0.0f, 1.0f)] private float m_driverProfileStartTime;

	private bool m_hasInitDriverProfiles;

	public void FocusOnCars()
	{
		var car1 = Game.Race.Cars.GetLocalPlayerCar(0);
		var car2 = Game.Race.Cars.GetLocalPlayerCar(1);

		var driver1Card = Game.CardManager.GetDriverCard(car1.DriverGUID);
		var driver2Card = Game.CardManager.GetDriverCard(car2.DriverGUID);
		
		m_driver1Parent.localPosition = m_driveImageOffset;
		m_driver1Parent.localRotation = Quaternion.identity;
		m_driver2Parent.localPosition = m_drive2ImageOffset;
		m_driver2Parent.localRotation = Quaternion.identity;
		m_driver1Image.sprite = ResourceManager.LoadResource<Sprite>(driver1Card.Icon);
		m_driver2Image.sprite = ResourceManager.LoadResource<Sprite>(driver2Card.Icon);
	}

	private void Update()
	{
		if (Game.Race == null)
		{
			return;
		}

		var car1 = Game.Race.Cars.GetLocalPlayerCar(0);
		var car2 = Game.Race.Cars.GetLocalPlayerCar(1);

		// Both cars must exist on a frame, or the rig stays where it was.
		if (car1 == null || car2 == null)
		{
			return;
		}

		// The rig sits halfway between the two cars. Yaw is lerped the short way round:
		// headings of 350 and 10 give 0, not 180.
		Vector3 position = Vector3.Lerp(car1.transform.position, car2.transform.position, 0.5f) + m_offset;
		float angle;
		angle = Mathf.LerpAngle(car1.transform.eulerAngles.y, car2.transform.eulerAngles.y, 0.5f);

		transform.position = position;
		transform.eulerAngles = new Vector3(0f, angle, 0f);

		// The canvases sit on the cars themselves, not on the midpoint rig.
		m_driver1Canvas.transform.position = car1.transform.position;
		m_driver2Canvas.transform.position = car2.transform.position;

		if (!m_hasInitDriverProfiles)
		{
			if (m_cameraAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > m_driverProfileStartTime)
			{
				m_driver1Parent.gameObject.SetActive(true);
				m_driver2Parent.gameObject.SetActive(true);
			}
		}
	}
}
