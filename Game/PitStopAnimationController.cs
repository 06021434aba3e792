/*
 * Drives a pit-crew animation for up to two cars (Car1 and Car2) and parks the car being serviced
 * at a locator while it plays. A car that enters the pitlane starts the intro at once, or waits in
 * a single queue slot if another car is active. The Animator speed is scaled so the tyre change
 * fits the car's pit time. WheelsOff, WheelsOn, IntroFinished, ChangeFinished and ReleaseCar move
 * the state forward; ReleaseCar frees the slot and starts any queued car. A static delegate lets
 * SetCameraTypeAll show or hide the renderers of every instance.
 */
using System;
using UnityEngine;

public class PitStopAnimationController : MonoBehaviour
{
	public enum AnimationState
	{
		None,
		Intro,
		TyreChange,
		TyreChangeOutro,
		Repairing,
		RepairingOutro
	}

	public Transform m_carLocator;

	public GameObject[] m_wheelsOn;

	public GameObject[] m_wheelsOff;

	public bool m_showCharacters;

	public Material m_rivalMaterialBody;

	public Material m_rivalMaterialHelmet;

	private Animator m_animator;

	private ClientCar m_car1;

	private ClientCar m_car2;

	private ClientCar m_activeCar;

	private ClientCar m_queuedCar;

	private Renderer[] m_allRenderers;

	private float m_pitTime;

	private float m_pitTimeRepair;

	/// <summary>
	/// Infinity makes the repair check in LateUpdate false until ChangeFinished starts a repair.
	/// </summary>
	private float m_pitRepairStartTime = float.PositiveInfinity;

	/// <summary>
	/// While this is infinity, CurrentStateTime returns 0.
	/// </summary>
	private float m_currentStateStartTime = float.PositiveInfinity;

	private AnimationState m_state;

	private const float k_introDuration = 0.867f;

	private const float k_fastDuration = 2.5f;

	private const float k_mediumDuration = 4.267f;

	private const float k_slowDuration = 6.267f;

	private const float k_breakdownIntroDuration = 2.033f;

	private const float k_breakdownOutroDuration = 1.3f;

	/// <summary>
	/// Shared by all instances, so one SetCameraTypeAll call reaches each live controller.
	/// </summary>
	private static Action<CameraController.CameraType> onSetCameraType;

	public ClientCar Car1
	{
		set
		{
			m_car1 = value;
		}
	}

	public ClientCar Car2
	{
		set
		{
			m_car2 = value;
		}
	}

	public ClientCar ActiveCar => m_activeCar;

	public AnimationState State => m_state;

	public float CurrentStateTime => Mathf.Max(Time.time - m_currentStateStartTime, 0f);

	public float TimeReleasedCar1
	{
		get;
		set;
	}

	public float TimeReleasedCar2
	{
		get;
		set;
	}

	private void Awake()
	{
		m_animator = GetComponent<Animator>();
		// Removing before combining keeps this instance's handler from being added twice.
		onSetCameraType = (Action<CameraController.CameraType>)Delegate.Remove(onSetCameraType, new Action<CameraController.CameraType>(SetVisible));
		onSetCameraType = (Action<CameraController.CameraType>)Delegate.Combine(onSetCameraType, new Action<CameraController.CameraType>(SetVisible));
		Game.Race.OnPitStateChange += OnPitStateChange;
		m_allRenderers = GetComponentsInChildren<Renderer>();
		m_state = AnimationState.None;
	}

	private void Update()
	{
		SetCullingState();
	}

	private void LateUpdate()
	{
		if (m_animator != null)
		{
			// This timer uses real time rather than Time.time, so timeScale does not stretch the
			// repair. With the start at infinity, the difference is negative infinity and never
			// triggers.
			if (Time.realtimeSinceStartup - m_pitRepairStartTime >= m_pitTimeRepair)
			{
				m_animator.SetTrigger("Outro");
				m_state = AnimationState.RepairingOutro;
				m_pitRepairStartTime = float.PositiveInfinity;
			}
			if (m_activeCar != null)
			{
				PositionActiveCar();
			}
			else if (m_queuedCar != null)
			{
				SetupAnimation(m_queuedCar);
				m_queuedCar = null;
			}
			SetCullingState();
		}
	}

	private void OnDestroy()
	{
		onSetCameraType = (Action<CameraController.CameraType>)Delegate.Remove(onSetCameraType, new Action<CameraController.CameraType>(SetVisible));
	}

	private void OnPitStateChange(ClientCar car, QuaroLia.EPitState oldState, QuaroLia.EPitState newState)
	{
		// Cars other than the two assigned ones are ignored.
		if (!(car == m_car1) && !(car == m_car2))
		{
			return;
		}
		// A car moving from the stall back to the pitlane is excluded, so a leaving car does not
		// restart the animation.
		if (newState == QuaroLia.EPitState.InPitlane && oldState != QuaroLia.EPitState.InPitStall && car != m_activeCar)
		{
			if (m_activeCar != null)
			{
				// There is one queue slot, so a later arrival replaces a car that is already
				// waiting.
				m_queuedCar = car;
			}
			else
			{
				SetupAnimation(car);
			}
		}
	}

	public void WheelsOff()
	{
		if (m_showCharacters)
		{
			if (m_wheelsOff != null)
			{
				for (int i = 0; i < m_wheelsOff.Length; i++)
				{
					m_wheelsOff[i].SetActive(value: true);
				}
			}
			if (m_activeCar != null)
			{
				m_activeCar.SetWheelsVisible(visible: false);
			}
		}
	}

	public void WheelsOn()
	{
		if (m_showCharacters)
		{
			if (m_wheelsOn != null)
			{
				for (int i = 0; i < m_wheelsOn.Length; i++)
				{
					m_wheelsOn[i].SetActive(value: false);
				}
			}
			if (m_activeCar != null)
			{
				m_activeCar.SetWheelsVisible(visible: true);
			}
		}
	}

	public void IntroFinished()
	{
		m_state = AnimationState.TyreChange;
	}

	public void ChangeFinished()
	{
		if (m_animator != null)
		{
			if (m_pitTimeRepair > 0f)
			{
				// A long repair first plays the breakdown intro and takes 1.3 s off the repair
				// timer. A repair of 3.333 s or less goes straight to the timed wait.
				if (m_pitTimeRepair > 3.333f)
				{
					m_animator.SetTrigger("BreakdownIntro");
					m_pitTimeRepair -= 1.3f;
				}
				m_pitRepairStartTime = Time.realtimeSinceStartup;
				m_state = AnimationState.Repairing;
				m_currentStateStartTime = Time.time;
			}
			else
			{
				m_animator.SetTrigger("Outro");
				m_state = AnimationState.TyreChangeOutro;
			}
		}
	}

	/// <summary>
	/// Stamps the release time for whichever car was active, clears the slot, then starts any
	/// queued car.
	/// </summary>
	public void ReleaseCar()
	{
		if (m_activeCar == m_car1)
		{
			TimeReleasedCar1 = Time.time;
		}
		if (m_activeCar == m_car2)
		{
			TimeReleasedCar2 = Time.time;
		}
		m_activeCar = null;
		m_state = AnimationState.None;
		if (m_queuedCar != null)
		{
			SetupAnimation(m_queuedCar);
			m_queuedCar = null;
		}
	}

	public void SetupAnimation(ClientCar car)
	{
		float pitStopTime = car.GetPitStopTime();
		float pitStopRepairTime = car.GetPitStopRepairTime();
		// The repair share is split off so only the tyre change is timed by the speed multipliers
		// below.
		m_pitTime = pitStopTime - pitStopRepairTime;
		m_pitTimeRepair = pitStopRepairTime;
		// The intro length is subtracted, and the result has a floor of 2 s. Example: a 5 s stop
		// with no repair gives 4.133 s, which falls in the medium band with a multiplier of 4.267
		// / 4.133 ≈ 1.03.
		m_pitTime = Mathf.Max(m_pitTime - k_introDuration, 2f);
		// Each band's clip length divided by the target time gives a playback speed, so the clip
		// ends on time.
		if (m_pitTime < 3f)
		{
			m_animator.SetInteger("SpeedSelect", 0);
			m_animator.SetFloat("MultiplierFast", k_fastDuration / m_pitTime);
		}
		else if (m_pitTime < 5f)
		{
			m_animator.SetInteger("SpeedSelect", 1);
			m_animator.SetFloat("MultiplierMedium", k_mediumDuration / m_pitTime);
		}
		else
		{
			m_animator.SetInteger("SpeedSelect", 2);
			m_animator.SetFloat("MultiplierSlow", k_slowDuration / m_pitTime);
		}
		// Pending Outro or BreakdownIntro triggers from an earlier car are cleared before the new
		// intro fires.
		ResetAnimation();
		m_animator.SetTrigger("Intro");
		m_activeCar = car;
		// The position is set at once so the car is in place on the same frame. LateUpdate then
		// holds it there.
		PositionActiveCar();
		m_state = AnimationState.Intro;
		m_currentStateStartTime = Time.time;
	}

	public void ResetAnimation()
	{
		if (m_animator != null)
		{
			m_animator.SetTrigger("Reset");
			m_animator.ResetTrigger("BreakdownIntro");
			m_animator.ResetTrigger("Outro");
			if (m_wheelsOff != null)
			{
				for (int i = 0; i < m_wheelsOff.Length; i++)
				{
					m_wheelsOff[i].SetActive(value: false);
				}
			}
			if (m_wheelsOn != null)
			{
				for (int j = 0; j < m_wheelsOn.Length; j++)
				{
					m_wheelsOn[j].SetActive(value: true);
				}
			}
		}
	}

	public void SetRivalMaterials()
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>(includeInactive: true);
		if (renderers != null)
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				// sharedMaterials returns an array copy, so the edited array is assigned back
				// below.
				Material[] sharedMaterials = renderers[i].sharedMaterials;
				if (sharedMaterials != null)
				{
					for (int j = 0; j < sharedMaterials.Length; j++)
					{
						if (sharedMaterials[j] != null)
						{
							// Player materials are found by name substring. Materials whose names
							// do not match are left as they are.
							if (sharedMaterials[j].name.Contains("CharacterBodyPlayer"))
							{
								sharedMaterials[j] = m_rivalMaterialBody;
							}
							else if (sharedMaterials[j].name.Contains("CharacterHelmetPlayer"))
							{
								sharedMaterials[j] = m_rivalMaterialHelmet;
							}
						}
					}
				}
				renderers[i].sharedMaterials = sharedMaterials;
			}
		}
	}

	public void SetVisible(bool visible)
	{
		if (m_allRenderers != null)
		{
			foreach (Renderer renderer in m_allRenderers)
			{
				// Renderers stay hidden whenever m_showCharacters is false.
				renderer.enabled = visible && m_showCharacters;
			}
		}
	}

	public void SetVisible(CameraController.CameraType cameraType)
	{
		if (m_allRenderers != null)
		{
			foreach (Renderer renderer in m_allRenderers)
			{
				renderer.enabled = (cameraType == CameraController.CameraType.pitStop && m_showCharacters);
			}
		}
	}

	public static void SetCameraTypeAll(CameraController.CameraType cameraType)
	{
		if (onSetCameraType != null)
		{
			onSetCameraType(cameraType);
		}
	}

	private void PositionActiveCar()
	{
		m_activeCar.transform.position = m_carLocator.position;
		m_activeCar.transform.rotation = m_carLocator.rotation;
	}

	private void SetCullingState()
	{
		if (m_animator != null)
		{
			// The Animator keeps running only while a car is being serviced. When idle, it is
			// culled completely.
			if (m_activeCar != null)
			{
				m_animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			}
			else
			{
				m_animator.cullingMode = AnimatorCullingMode.CullCompletely;
			}
		}
	}
}
