/*
 * Pushes lighting, bloom, cloud and weather values into global shader properties from one active
 * instance, in edit mode too. Awake registers the instance and caches property IDs. Each Update
 * reads wetness and weather from the running race, eases cloud cover and darkening toward weather
 * targets, and sets those globals. The remaining inspector values are sent once in a player build
 * but every frame in the editor. Static helpers convert colours for these shaders.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShaderConsts : MonoBehaviour
{
	public static string k_bloomMaskOverrideFloatProperty = "_BloomMaskOverride";

	//Editor property
	[Header("Lighting")]
	public float LightmapScale = 2.0f;
	public float LightmapSpecScale = 1.0f;
	public Color ReflectionCubemapAmbientColor = new Color(0.1f, 0.1f, 0.1f, 0);
	public Color ReflectionCubemapSkyColor = new Color(0.25f, 0.25f, 0.25f, 0);
	public float m_entireTrackGlobalDarken = 0.2f;

	[Header("Bloom")]
	[Range(0, 2)]
	public float BloomThresholdMin = 0.8f;
	[Range(0, 2)]
	public float BloomThresholdMax = 1.6f;
	public float BloomIntensity = 1.5f;

	[Header("Weather")]
	public bool EnableCloudShadows;
	public Texture2D CloudShadowTexture;
	[Range(0.0f, 1.0f)]
	public float m_cloudCover;
	public float CloudScale = 1.0f;
	public Vector2 CloudScroll = new Vector2(9.0f, 7.0f);
	[Range(0.0f, 1.0f)]
	public float m_globalDarken = 1.0f;
	[Range(0.0f, 1.0f)]
	public float m_trackWetness;

	[Header("Occluded Vehicle Silhouette")]
	public bool EnableOccludedSilhouette;

	//Singleton instance
	public static ShaderConsts Instance
	{
		get
		{
			return m_instance;
		}
	}

	public static bool HasInstance
	{
		get
		{
			return m_instance != null;
		}
	}

	//-------PRIVATE--------	

	bool ConstsInitialised;
	bool m_fogActive;
	int m_trackWetnessShaderProperty;
	int m_cloudCoverShaderProperty;
	int m_globalDarkenShaderProperty;
	/// <summary>
	/// Set by each Awake, claimed in Update when empty, and cleared in OnDestroy only by its owner.
	/// </summary>
	static ShaderConsts m_instance;

	//Mono lifecycle methods
	void Awake()
	{
		m_instance = this;

		if (Application.isEditor && !Application.isPlaying)
		{
			ShaderLods.SetLod(QualitySettings.GetQualityLevel());
		}

		m_trackWetnessShaderProperty = Shader.PropertyToID("_TrackWetness");
		m_cloudCoverShaderProperty = Shader.PropertyToID("_CloudCover");
		m_globalDarkenShaderProperty = Shader.PropertyToID("_GlobalDarken");
	}

	// Update is called once per frame
	void Update()
	{
		// An instance that finds the slot empty takes over and restores fog if it had turned fog
		// off. Any other non-owner does nothing.
		if (m_instance == null)
		{
			m_instance = this;
			SetEntireTrackCameraActive(false);
		}
		else if (m_instance != this)
		{
			return;
		}

		bool entireTrackCameraActive = false;

		if (Application.isPlaying)
		{
			if (ZalnoviaSingleton<Game>.Exists && Game.Race != null)
			{
				m_trackWetness = Game.Race.TrackWetness;

				if (Game.RaceMode != QuaroLia.RaceMode.RaceReplay)
				{
					float globalDarken = 1.0f;
					float cloudCover = 0.0f;

					switch (Game.Race.CurrentWeather())
					{
						default: break;
						case WeatherType.Cloudy: { globalDarken = 1.0f; cloudCover = 0.4f; } break;
						case WeatherType.Overcast: { globalDarken = 1.0f; cloudCover = 0.8f; } break;
						case WeatherType.RainLight: { globalDarken = 0.85f; cloudCover = 1.0f; } break;
						case WeatherType.RainHeavy: { globalDarken = 0.7f; cloudCover = 1.0f; } break;
					}

					// Each frame the lerp closes a deltaTime fraction of the gap: at 60 fps, cover
					// heading from 0 to 0.8 reaches about 0.013 after one frame.
					m_cloudCover = Mathf.Lerp(m_cloudCover, cloudCover, Time.deltaTime);
					m_globalDarken = Mathf.Lerp(m_globalDarken, globalDarken, Time.deltaTime);
				}
				else
				{
					m_cloudCover = 0.0f;
					m_globalDarken = 1.0f;
				}

				if (Game.RaceMode != QuaroLia.RaceMode.RaceReplay &&
					Game.Race.Track != null &&
					Game.Race.Track.CameraController != null &&
					Game.Race.Track.CameraController.IsEntireTrackCameraActive)
				{
					entireTrackCameraActive = true;
				}
			}
			else
			{
				m_trackWetness = 0.0f;
				m_cloudCover = 0.0f;
				m_globalDarken = 1.0f;
			}
		}

		Shader.SetGlobalFloat(m_trackWetnessShaderProperty, m_trackWetness);
		Shader.SetGlobalFloat(m_cloudCoverShaderProperty, m_cloudCover);
		// Shaders receive the darkening amount, not the brightness. m_globalDarken 0.85 sends
		// 0.15, and the entire-track camera sends 1 - 0.2 = 0.8 by default.
		Shader.SetGlobalFloat(m_globalDarkenShaderProperty, !entireTrackCameraActive ? (1.0f - m_globalDarken) : (1.0f - m_entireTrackGlobalDarken));

		// The editor resends the values below every frame so that inspector edits show.
		if (ConstsInitialised && !Application.isEditor)
		{
			return;
		}

		// lighting
		Shader.SetGlobalFloat("_LightmapScale", LightmapScale);
		Shader.SetGlobalFloat("_LightmapSpecScale", LightmapSpecScale);
		Shader.SetGlobalColor("_ReflectionCubemapAmbientColor", ReflectionCubemapAmbientColor);
		Shader.SetGlobalColor("_ReflectionCubemapSkyColor", ReflectionCubemapSkyColor);

		// bloom
		Shader.SetGlobalFloat("_BloomThresholdMin", BloomThresholdMin);
		Shader.SetGlobalFloat("_BloomThresholdMax", BloomThresholdMax);
		Shader.SetGlobalFloat("_BloomIntensity", BloomIntensity);

		// Only the first directional light is used. Its forward is negated to point toward the
		// light, and colour times intensity is squared per channel.
		Light[] dlights = Light.GetLights(LightType.Directional, 0);
		if (dlights.Length >= 1)
		{
			Light dlight = dlights[0];
			Shader.SetGlobalVector("_EnvLightDir", -dlight.transform.forward);
			Shader.SetGlobalVector("_EnvLightColor", ToLinear(dlight.color * dlight.intensity));
		}

		if (EnableCloudShadows && CloudShadowTexture != null)
		{
			Shader.SetGlobalTexture("_CloudShadowTexture", CloudShadowTexture);
			// Values are divided by 1000, so scroll (9, 7) and scale 1 become 0.009, 0.007 and
			// 0.001.
			Shader.SetGlobalVector("_CloudShadowParameters", new Vector4(CloudScroll.x / 1000.0f, CloudScroll.y / 1000.0f, CloudScale / 1000.0f, 0.0f));
		}
		else
		{
			Shader.SetGlobalTexture("_CloudShadowTexture", null);
			Shader.SetGlobalVector("_CloudShadowParameters", new Vector4(0.0f, 0.0f, 1.0f, 1.0f));
		}

		ConstsInitialised = true;
	}

	void OnDestroy()
	{
		if (m_instance == this)
		{
			m_instance = null;
		}
	}

	//Public static methods	
	public static Vector4 ToLinear(Color col)
	{
		// Squares r, g and b and keeps alpha, so 0.5 becomes 0.25.
		return new Vector4(col.r * col.r, col.g * col.g, col.b * col.b, col.a);
	}

	public static Vector4 ToLinear(Color col, float alpha)
	{
		return new Vector4(col.r * col.r, col.g * col.g, col.b * col.b, alpha);
	}

	public static Color EnergyConserve(Color diff, Color spec)
	{
		// Diffuse keeps what specular leaves: a specular peak of 0.3 keeps 70 percent, and a peak
		// of 1 or more gives black with diffuse alpha kept.
		float val = Mathf.Max(1.0f - spec.maxColorComponent, 0.0f);
		return new Color(diff.r * val, diff.g * val, diff.b * val, diff.a);
	}

	//Public methods
	public void SetEntireTrackCameraActive(bool active)
	{
		if (active)
		{
			// Fog is remembered so that deactivation turns it back on only if it was on.
			m_fogActive = RenderSettings.fog;
			RenderSettings.fog = false;
		}
		else if (m_fogActive)
		{
			RenderSettings.fog = true;
		}
	}
}
