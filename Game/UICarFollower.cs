/*
 * Keeps a UI element over the car picked by carIndex. OnEnable looks the car up, and each
 * FixedUpdate sets the Animator's Active flag from the car's incident state. While the race camera
 * is enabled, it also projects a point one unit above the car to screen space and adds a pixel
 * offset. If there is no car, the element deactivates itself, and re-enabling it looks the car up
 * again.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Animator))]
public class UICarFollower : MonoBehaviour
{
	public int carIndex;

	[SerializeField]
	private ClientCar m_carToFollow;

	private RectTransform m_driverInfo;

	private Animator m_animator;

	public Vector2 offset;

	private void Awake()
	{
		m_driverInfo = base.GetComponent<RectTransform>();
		m_animator = base.GetComponent<Animator>();
	}

	private void OnEnable()
	{
		m_carToFollow = Game.Race.Cars.GetCar(carIndex);
	}

	private void FixedUpdate()
	{
		if (m_carToFollow == null)
		{
			m_driverInfo.gameObject.SetActive(value: false);
			return;
		}
		m_animator.SetBool("Active", m_carToFollow.DrivingStyle == QuaroLia.EDrivingStyle.Incident);
		if (!RaceManager.CameraController.CameraEnabled)
		{
			return;
		}
		Vector3 position = Camera.main.WorldToScreenPoint(m_carToFollow.transform.position + Vector3.up * 1f);
		position.z = 0f;
		position.x += offset.x;
		position.y += offset.y;
		m_driverInfo.position = position;
	}
}
