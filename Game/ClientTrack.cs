/*
 * Sets up a race track scene object and the cars that run on it. Awake reads the layout from a
 * child AITrack, places pit stop animation objects at the layout's pit points, copies the finish
 * line material and turns off shadow casting. OnRaceStarted then links those animations to the
 * local player and rival cars and enables spatial audio, while Update fires the finish line
 * effects once, after the first car finishes. SpawnCar registers each car it creates in
 * m_carControllers, and the car's list position becomes the controller index passed to its Init.
 */
using System.Linq;
using Zalnovia.Core.UDP;
using UnityEngine;
using QuaroLia;
using UnityEngine.Playables;

/*
 * Class for all track-related entities
 * 
 * Uses AITrack which contains layout of track
 */

public class ClientTrack : MonoBehaviour
{
	/// <summary>
	/// Must be assigned whenever the layout contains a PitStop point, because Awake hands the
	/// player's pit stop animation to it without a null check.
	/// </summary>
	[SerializeField] private CameraController				m_cameraController = null;
	[SerializeField] private GameObject						m_spatialAudioClips = null;

	[Header("Meshes")]
	[SerializeField] private MeshRenderer					m_trackRenderer = null;
	[SerializeField] private MeshRenderer					m_finishLineRenderer = null;
	[SerializeField] private MeshRenderer[]					m_qualifyingRenderers = new MeshRenderer[0];
	
	[SerializeField][Header("Entire Track Camera")]
	private GameObject										m_entireTrackGroup = null;
	
	[SerializeField][Header("FinishLine Effects")]
	private PlayableDirector								m_finishLineParticles = null;
	[SerializeField] private AudioSource					m_finishLineAudio = null;
	[SerializeField] private AnimationCurve					m_qualifyingCameraAngleCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));

	/// <summary>
	/// Created lazily by TintSkyBox so the exposure and tint are set on a copy rather than on the
	/// original skybox material.
	/// </summary>
	private Material										skyMat = null;
	
	private Material										m_finishLineMat = null;
	/// <summary>
	/// Latches after the first finish so the particles and audio are triggered only once per track
	/// instance.
	/// </summary>
	private bool											m_finishLineParticlesPlayed = false;
	public TrackLayout Layout { get; private set; }
	
	/// <summary>
	/// Each matching track point overwrites these fields, so with several PitStop or OpponentPit
	/// points only the last created controller is kept here and later destroyed by
	/// DestroyPitStopAnimations.
	/// </summary>
	private PitStopAnimationController						m_pitStopAnimationPlayer;
	private PitStopAnimationController						m_pitStopAnimationRival;
	private const string									k_pitStopAnimPrefabName = "PitStopAnimation";

	/// <summary>
	/// A car's position in this list is its controller index; DestroyCars empties it, so indices
	/// restart from zero.
	/// </summary>
	protected System.Collections.Generic.List<ClientCar>	m_carControllers					= new System.Collections.Generic.List<ClientCar>();

	public AnimationCurve QualifyingCameraAngleCurve
	{
		get { return m_qualifyingCameraAngleCurve; }
	}
	
	public CameraController CameraController
	{
		get { return m_cameraController; }
	}
	
	public MeshRenderer TrackRenderer
	{
		get { return m_trackRenderer; }
		set { m_trackRenderer = value; }
	}
	
	public MeshRenderer[] QualifyingRenderers
	{
		get { return m_qualifyingRenderers; }
		set { m_qualifyingRenderers = value; }
	}
	
	public int NumCars
	{
		get { return m_carControllers.Count; }
	}

	public Transform FinishLine
	{
		get { return !m_finishLineRenderer ? null : m_finishLineRenderer.transform; }
	}

	private void Awake()
	{
		// Either early return below leaves Layout null and skips the race start subscription, the
		// material copy and the shadow changes.
		AITrack track = GetComponentInChildren<AITrack>();
		if (track == null)
		{
			Debug.LogError(string.Format("{0} - No AITrack in ClientTrack's children?", name), this);
			return;
		}
		
		if (track.layout == null)
		{
			Debug.LogError(string.Format("{0} - AITrack has no layout?", track.name), track);
			return;
		}

		Layout = track.layout;

		ToggleSpatialAudio(false);

		// Loaded by name from a Resources folder; if it is missing, no pit stop animations are
		// created and OnRaceStarted's null checks skip the car wiring.
		GameObject pitStopPrefab = Resources.Load<GameObject>(k_pitStopAnimPrefabName);
		if (pitStopPrefab != null)
		{
			for (int i = 0; i < Layout.NumPoints; i++)
			{
				AITrackPoint point = Layout.TrackPoints[i];
				if (point.Type == AITrackPoint.EType.PitStop)
				{
					// The prefab faces along the layout's direction at that point with world up
					// kept vertical, and is placed at the layout's pit stop position for the
					// point.
					Vector3 direction = HClass.Convert(Layout.GetPointDir(i));
					Vector3 position = HClass.Convert(Layout.GetPitStopPosition(point));
					Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);

					GameObject outputGameObj = (GameObject)Instantiate(pitStopPrefab, position, rotation);
					m_pitStopAnimationPlayer = outputGameObj.GetComponent<PitStopAnimationController>();
					m_pitStopAnimationPlayer.SetVisible(false);
					m_cameraController.PitStopAnimationPlayer = m_pitStopAnimationPlayer;
				}				
				else if (point.Type == AITrackPoint.EType.OpponentPit)
				{
					Vector3 direction = HClass.Convert(Layout.GetPointDir(i));
					Vector3 position = HClass.Convert(Layout.GetPitStopPosition(point));
					Quaternion rotation = Quaternion.LookRotation(direction, Vector3.up);

					GameObject outputGameObj = (GameObject)Instantiate(pitStopPrefab, position, rotation);
					m_pitStopAnimationRival = outputGameObj.GetComponent<PitStopAnimationController>();
					m_pitStopAnimationRival.SetVisible(false);
					// The rival copy gets rival materials and, unlike the player's, is not passed
					// to the camera controller.
					m_pitStopAnimationRival.SetRivalMaterials();
				}
			}
		}

		// OnRaceStarted looks the cars up through Game.Race.Cars at that moment, so it sees them
		// as they stand when the race starts.
		Game.Race.OnRaceStarted += OnRaceStarted;

		if (m_finishLineRenderer)
		{
			// Gives this renderer its own material instance, so edits made through it do not reach
			// the shared asset.
			m_finishLineMat = new Material(m_finishLineRenderer.sharedMaterial);
			m_finishLineRenderer.material = m_finishLineMat;
		}

		if (m_finishLineAudio != null)
		{
			m_finishLineAudio.mute = true;
		}

		// Disable shadowcasting
		var renderers = GetComponentsInChildren<Renderer>();
		if (renderers != null)
		{
			// The parameterless GetComponentsInChildren skips inactive objects, and the pit stop
			// animations were instantiated without a parent, so neither has its shadow mode
			// changed here.
			foreach (var r in renderers)
			{
				r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
		}
	}

	private void OnRaceStarted()
	{
		// Enable spatial audio only when the race starts
		ToggleSpatialAudio(true);

		if (m_pitStopAnimationPlayer != null)
		{
			// Local player cars 0 and 1 become the two cars served by the player's pit stop
			// animation; the rival animation gets rival cars 0 and 1 the same way.
			m_pitStopAnimationPlayer.Car1 = Game.Race.Cars.GetLocalPlayerCar(0);
			m_pitStopAnimationPlayer.Car2 = Game.Race.Cars.GetLocalPlayerCar(1);
		}

		if (m_pitStopAnimationRival != null)
		{
			m_pitStopAnimationRival.Car1 = Game.Race.Cars.GetRivalCar(0);
			m_pitStopAnimationRival.Car2 = Game.Race.Cars.GetRivalCar(1);
		}
	}

	private void ToggleSpatialAudio(bool isActive)
	{
		if (m_spatialAudioClips != null)
		{
			m_spatialAudioClips.SetActive(isActive);
		}
	}

	private void Update()
	{
		if (Game.RaceMode == RaceMode.Race || Game.RaceMode == RaceMode.QuickRace)
		{
			// Play Finish Line Particles
			if (!m_finishLineParticlesPlayed && Game.Race.Cars.HasAnyCarFinished())
			{
				if (m_finishLineParticles != null)
				{
					m_finishLineParticles.Play();
				}

				if (m_finishLineAudio != null)
				{
					m_finishLineAudio.mute = false;
				}

				m_finishLineParticlesPlayed = true;
			}
		}
	}

	/// <summary>
	/// Gloom blends from full exposure and a mid grey tint toward 0.3 exposure and black; Lerp
	/// clamps gloom to 0..1, so a gloom of 0.5 gives exposure 0.65 and about 47 per colour channel.
	/// </summary>
	private void TintSkyBox(float gloom)
	{
		if (skyMat == null)
		{
			skyMat = new Material(RenderSettings.skybox);
			skyMat.name = "Skybox Instance";
			RenderSettings.skybox = skyMat;
		}

		RenderSettings.skybox.SetFloat("_Exposure", Mathf.Lerp(1.0f, 0.3f, gloom));
		RenderSettings.skybox.SetColor("_SkyTint", Color.Lerp(new Color32(94, 94, 94, 255), new Color32(0, 0, 0, 255), gloom));
	}

	/// <summary>
	/// Destroy is deferred to the end of the frame, but the list is cleared at once, so NumCars
	/// reads zero immediately and the next registration gets index 0.
	/// </summary>
	public void DestroyCars()
	{
		foreach (var car in m_carControllers)
		{
			Destroy(car.gameObject);
		}
		
		m_carControllers.Clear();
	}

	public void DestroyPitStopAnimations()
	{
		if (m_pitStopAnimationPlayer != null)
		{
			Destroy(m_pitStopAnimationPlayer.gameObject);
		}

		if (m_pitStopAnimationRival != null)
		{
			Destroy(m_pitStopAnimationRival.gameObject);
		}
	}

	/// <summary>
	/// Builds the safety car first from loadouts[0] with team index -1, then two cars per loadout,
	/// giving 1 + 2 × loadouts.Length cars in spawn order; five loadouts give eleven. An empty
	/// array fails on loadouts[0].
	/// </summary>
	public ClientCar[] SpawnCarsOnClient(TeamLoadoutData[] loadouts, GameRules rules, int playerTeamIndex, int rivalTeamIndex)
	{
		var controllers = new System.Collections.Generic.List<ClientCar>();

		// Spawn Safety Car
		var safetyCarIndex = -1;
		ClientCar safetyCarController = SpawnCar(loadouts[0], rules, safetyCarIndex, 0, Team.Safety, ECarType.SafetyCar);
		controllers.Add(safetyCarController);

		for (int i = 0; i < loadouts.Length; ++i)
		{
			// The player and rival teams get their named Team values and other teams are cast
			// straight from their index; the rival team's cars are also given ECarType.Player, and
			// a negative rivalTeamIndex leaves every non-player team as an opponent.
			var teamType = i == playerTeamIndex ? Team.Player : (i == rivalTeamIndex ? Team.Rival : (Team)i);
			var teamCarType = ECarType.Opponent;
			if (i == playerTeamIndex)
			{
				teamCarType = ECarType.Player;
			}
			else if (rivalTeamIndex >= 0 && i == rivalTeamIndex)
			{
				teamCarType = ECarType.Player;
			}

			for (int j = 0; j < 2; ++j)
			{
				ClientCar controller = SpawnCar(loadouts[i], rules, i, j, teamType, teamCarType);
				controllers.Add(controller);
			}
		}

		return controllers.ToArray();
	}

	public ClientCar[] SpawnCarsOnClient(TeamLoadoutData[] loadouts, GameRules rules, int playerTeamIndex)
	{
		var controllers = new System.Collections.Generic.List<ClientCar>();

		// Spawn Safety Car
		var safetyCarIndex = -1;
		ClientCar safetyCarController = SpawnCar(loadouts[0], rules, safetyCarIndex, 0, Team.Safety, ECarType.SafetyCar);
		controllers.Add(safetyCarController);

		for (int i = 0; i < loadouts.Length; ++i)
		{
			// Non-player teams use index plus one as their Team value, so with the player at index
			// 0 the team at index 1 becomes (Team)2.
			var teamType = i == playerTeamIndex ? Team.Player : (Team)(i + 1);
			var teamCarType = ECarType.Opponent;
			if (i == playerTeamIndex)
			{
				teamCarType = ECarType.Player;
			}

			for (int j = 0; j < 2; ++j)
			{
				ClientCar controller = SpawnCar(loadouts[i], rules, i, j, teamType, teamCarType);
				controllers.Add(controller);
			}
		}

		return controllers.ToArray();
	}

	public ClientCar SpawnCar(TeamLoadoutData teamLoadout, GameRules rules, int teamIndex, int driverIndex, Team teamEnum, ECarType carType)
	{
		var isSafetyCar = teamEnum == Team.Safety;

		var carPrefab = isSafetyCar ? Game.SafetyCarPrefab : Game.CarPrefab;

		var carObj = Instantiate(carPrefab, Game.CarsSpawnParent);
		// Registration happens before Init so the list index can be passed in as the controller
		// index.
		int controllerIndex = RegisterController(carObj);
		if (!isSafetyCar)
		{
			var driverCardId = driverIndex == 0 ? teamLoadout.m_driver1Component : teamLoadout.m_driver2Component;
			
			DriverCard driverCard;
			// These two fixed GUIDs bypass the card manager and build a card from the first driver
			// stats of CarStats.MaxLoadout or MinLoadout respectively; any other GUID is looked up
			// together with its level.
			if (driverCardId.Guid == "ffffffff-ffff-ffff-ffff-ffffffffffff")
			{
				var driverStats = CarStats.MaxLoadout().m_driver1;

				driverCard = new DriverCard("5ba100ef-4929-4e49-8d10-759a92b4e212", "Max Driver", "Max", 1, 0, Rarity.Legendary, 0, "IconHelmet_24_002", driverStats.Overtaking, driverStats.Blocking, driverStats.Smoothness, driverStats.FuelUse, driverStats.TyreUse, driverStats.WetnessAbility, 0);
			}
			else if (driverCardId.Guid == "eeeeeeee-eeee-eeee-eeee-eeeeeeeeeeee")
			{
				var driverStats = CarStats.MinLoadout().m_driver1;

				driverCard = new DriverCard("5ba100ef-4929-4e49-8d10-759a92b4e212", "Min Driver", "Min", 1, 0, Rarity.Legendary, 0, "IconHelmet_24_001", driverStats.Overtaking, driverStats.Blocking, driverStats.Smoothness, driverStats.FuelUse, driverStats.TyreUse, driverStats.WetnessAbility, 0);
			}
			else
			{
				driverCard = Game.CardManager.GetDriverCard(driverCardId.Guid, driverCardId.Level);
			}

			carObj.SetDriver(driverCard);
		}

		carObj.Init(rules, Layout, controllerIndex, driverIndex, teamIndex, teamEnum, carType);
		
		// Removing rival entity opponent on FTUE race
		if (Game.FTUE.IsFTUEInPracticeRace && carObj.IsRival)
		{
			// The car stays registered and initialised even though its object is deactivated.
			carObj.gameObject.SetActive(false);
		}
		
		return carObj;
	}

	public int RegisterController(ClientCar controller)
	{
		// Add controller and return it's index in the collection
		m_carControllers.Add(controller);
		// The index is taken after appending, so the first car gets 0 and the third gets 2.
		return m_carControllers.Count - 1;
	}

	public void EnableEntireTrackCameraGroup(bool enable)
	{
		if(m_entireTrackGroup!=null)
		{
			m_entireTrackGroup.SetActive(enable);
		}
        
		if(m_finishLineParticles!=null)
		{
            // Always opposite with Entire track state
			m_finishLineParticles.gameObject.SetActive(!enable);
        }
		
	}
	
	public void ToggleTrackEnabled()
	{
		// Uses activeInHierarchy, so while a parent is inactive this sets the track active on
		// itself rather than turning it off.
		gameObject.SetActive(!gameObject.activeInHierarchy);
	}
}
