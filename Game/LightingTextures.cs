/*
 * Helpers for building lighting textures. GetTextureFormat picks the first half or float format
 * the device supports, in the array's order from one channel to four, and falls back to RGBA32
 * with an error log. CreateTexture makes clamped, bilinear textures without mipmaps in that
 * format.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightingTextures : MonoBehaviour
{
	TextureFormat[] desiredTextureFormats = new TextureFormat[] { TextureFormat.RHalf, TextureFormat.RFloat, TextureFormat.RGHalf, TextureFormat.RGFloat, TextureFormat.RGBAHalf, TextureFormat.RGBAFloat };

	void Update()
	{

	}

	private void OnDisable()
	{

	}

	TextureFormat GetTextureFormat()
	{
		// return a the first supported format
		foreach (TextureFormat format in desiredTextureFormats)
		{
			if (SystemInfo.SupportsTextureFormat(format))
			{
				Debug.Log("Using TextureFormat: " + format);
				return format;
			}
		}

		TextureFormat fallbackFormat = TextureFormat.RGBA32;

		Debug.LogError("FALLBACK: Using TextureFormat: " + fallbackFormat);
		return fallbackFormat;
	}

	Texture2D CreateTexture(int width, int height)
	{
		Texture2D tex2d = new Texture2D(width, height, GetTextureFormat(), false);

		// settings
		tex2d.wrapMode = TextureWrapMode.Clamp;
		tex2d.filterMode = FilterMode.Bilinear;
		tex2d.anisoLevel = 1;

		return tex2d;
	}

	float RoughnessToSpecPower(float roughness)
	{
		// Maps roughness to a specular power. For 0.5, ln(0.514) is about -0.666, a is about -15.0
		// and the power is about 226; for 1 the power is about 8.
		float a = 10.0f / Mathf.Log((1.0f - roughness) * 0.968f + 0.03f);
		return a * a;
	}

}
