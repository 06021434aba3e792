/*
 * Holds global shader quality state in static properties that other code reads. SetLod stores the
 * level, enables the SHADER_LOD keyword matching it and disables the other two. It then sets
 * particle shading, cubemap blending, specular light count and particle resolution for that level.
 * Finally it reads scene resolution from the ScreenRes player preference, which defaults to Full.
 * Of the settings, only particle shading also toggles a global keyword.
 */
using UnityEngine;

// Quality levels: 0=Low, 1=Medium, 2=High
public static class ShaderLods
{
	public static int Lod 
	{
		get { return m_lod; }
		private set { m_lod = value; }
	}

	public static bool ParticleShading { get; private set; }
	public static bool ReflectionCubemapBlending { get; private set; }
	public static int NumSpecularLights { get; private set; }

	public static ResolutionScale DepthResolutionScale 
	{
		get { return m_depthResolutionScale; }
		private set { m_depthResolutionScale = value; }
	}
	public static ResolutionScale ParticleResolutionScale 
	{
		get { return m_particleResolutionScale; }
		private set { m_particleResolutionScale = value; }
	}
	public static ResolutionScale SceneResolutionScale 
	{
		get { return m_sceneResolutionScale; }
		private set { m_sceneResolutionScale = value; }
	}

	public enum ResolutionScale
	{
		/// <summary>
		/// Each value is the denominator of its fraction, so Half is 2 and Quarter is 4.
		/// </summary>
		Full = 1,
		Half = 2,
		Quarter = 4,
		Eighth = 8
	}

	public const int HighLod = 2;
	public const int MidLod = 1;
	public const int LowLod = 0;

	public const int MinSpecularLights = 1;
	public const int MaxSpecularLights = 2;

	public static string[] ReflectionCubemapKeywords = new string[] { "REFLECTION_CUBEMAP_SINGLE", "REFLECTION_CUBEMAP_BLEND" };
	public static string[] SpecularLightKeywords = new string[] { "ONE_SPEC_LIGHT", "TWO_SPEC_LIGHTS" };
	public const string ParticleShadingKeyword = "PARTICLE_SHADING";

	/// <summary>
	/// These defaults hold until Create or SetLod runs.
	/// </summary>
	private static int m_lod = HighLod;
	private static ResolutionScale m_depthResolutionScale = ResolutionScale.Full;
	private static ResolutionScale m_particleResolutionScale = ResolutionScale.Full;
	private static ResolutionScale m_sceneResolutionScale = ResolutionScale.Full;
	
	
	public static void Create()
	{
		// Uses the project's current quality level index as the LOD.
		SetLod(QualitySettings.GetQualityLevel());
	}

	public static string GetLodKeyword(int lod)
	{
		return "SHADER_LOD_" + lod;
	}

	public static void SetLod(int lod)
	{
		Lod = lod;

		// A level outside 0..2 disables all three keywords.
		for (int i = LowLod; i <= HighLod; ++i)
		{
			string keyword = GetLodKeyword(i);
			if (i == lod)
			{
				Shader.EnableKeyword(keyword);
			}
			else
			{
				Shader.DisableKeyword(keyword);
			}
		}

		// Switch settings
		if (lod == HighLod)
		{
			EnableParticleShading(true);
			EnableReflectionCubemapBlending(true);
			SetNumSpecularLights(2);

			SetParticleResolutionScale(ResolutionScale.Full);
		}
		else if (lod == MidLod)
		{
			EnableParticleShading(false);
			EnableReflectionCubemapBlending(false);
			SetNumSpecularLights(1);

			SetParticleResolutionScale(ResolutionScale.Half);
		}
		else
		{
			// Any level other than 1 or 2 gets these low settings, including levels above 2.
			EnableParticleShading(false);
			EnableReflectionCubemapBlending(false);
			SetNumSpecularLights(1);

			SetParticleResolutionScale(ResolutionScale.Quarter);
		}
		// The stored integer is cast straight to the enum, so the preference should hold 1, 2, 4
		// or 8.
		SetSceneResolutionScale((ResolutionScale)PlayerPrefs.GetInt("ScreenRes", (int)ResolutionScale.Full));
	}

	public static void EnableParticleShading(bool enable)
	{
		ParticleShading = enable;
		if (enable)
		{
			Shader.EnableKeyword(ParticleShadingKeyword);
		}
		else
		{
			Shader.DisableKeyword(ParticleShadingKeyword);
		}
	}

	public static void EnableReflectionCubemapBlending(bool enable)
	{
		// Only stored here: unlike particle shading, no keyword changes.
		ReflectionCubemapBlending = enable;
	}

	public static void SetNumSpecularLights(int max)
	{
		NumSpecularLights = max;
	}

	public static void SetParticleResolutionScale(ResolutionScale scale)
	{
		ParticleResolutionScale = scale;
	}

	public static void SetSceneResolutionScale(ResolutionScale scale)
	{
		SceneResolutionScale = scale;
	}
}
