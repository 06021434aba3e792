/*
 * Exposes ShaderLods setters as component methods so that scene objects or events can call them,
 * with each argument forwarded unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShaderLodsControl : MonoBehaviour
{
	public void SetLod(int lod)
	{
		ShaderLods.SetLod(lod);
	}

	public void EnableParticleShading(bool enable)
	{
		ShaderLods.EnableParticleShading(enable);
	}

	public void EnableReflectionCubemapBlending(bool enable)
	{
		ShaderLods.EnableReflectionCubemapBlending(enable);
	}

	public void SetMaxSpecularLights(int max)
	{
		ShaderLods.SetNumSpecularLights(max);
	}
}
