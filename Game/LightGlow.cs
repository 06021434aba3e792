/*
 * Orients and fades a glow object each time a camera is about to render it, in edit mode as well
 * as play mode. DoUpdate turns the object to face that camera unless m_dontLookAtCamera is set. It
 * then compares the camera direction with a forward axis built from two Euler angles and, as
 * enabled, shrinks the scale and lowers the material's _Opacity as the angle grows.
 */
using UnityEngine;
[ExecuteInEditMode]
public partial class LightGlow : MonoBehaviour
{
	public float Size = 1;

	public bool m_scaleSizeWithAngle = false;
	public bool m_scaleOpacityWithAngle = false;
	public bool m_dontLookAtCamera = false;
	public float m_forwardRotationX = 0;
	public float m_forwardRotationY = 0;
	public float m_angleLimit = 90.0f;

	private Material m_glowMaterial;

	private void OnWillRenderObject()
	{
		DoUpdate(Camera.current);
	}

	private void DoUpdate(Camera cam)
	{
		// In edit mode the forward axis is rebuilt on every render so that inspector angle changes
		// show at once. In play mode it is rebuilt only while still zero.
		if (m_forward == Vector3.zero || !Application.isPlaying)
		{
			m_forward = Quaternion.Euler(m_forwardRotationX, m_forwardRotationY, 0.0f) * new Vector3(0.0f, 0.0f, 1.0f);
		}

		Vector3 cameraOffset = cam.transform.position - transform.position;

		if (!m_dontLookAtCamera)
		{
			transform.LookAt(cam.transform.position);
		}

		// if we're scaling based upon angle to camera
		if (m_scaleSizeWithAngle || m_scaleOpacityWithAngle)
		{
			// normalise
			Vector3 forwardDir = transform.parent != null ? transform.parent.TransformDirection(m_forward) : m_forward;
			Vector3 incidentDir = Vector3.Normalize(cameraOffset);

			// dot product (1 if orientated the same way, 0 if they're perpendicular, -1 if opposite directions)
			float dotAngle = Vector3.Dot(forwardDir, incidentDir);

			// v small, v large
			float glowScale = Mathf.Max(1.0f - Mathf.Pow(((1.0f - dotAngle) * (90.0f / m_angleLimit)), 3.0f), 0.0f);

			// glowScale is 1 - ((1 - dot) * 90 / m_angleLimit)^3, clamped at 0. With limit 90, dot
			// 1 gives 1, dot 0.5 gives 0.875 and dot 0 gives 0; with limit 45, dot 0.5 already
			// gives 0.
			if (m_scaleSizeWithAngle)
			{
				// set size
				float scale = glowScale * Size;
				transform.localScale = new Vector3(scale, scale, scale);
			}

			if (m_scaleOpacityWithAngle)
			{
				if (m_glowMaterial == null || !Application.isPlaying)
				{
					// The shared material is written, so the opacity reaches every renderer using
					// it.
					m_glowMaterial = GetComponent<Renderer>().sharedMaterial;
				}

				if (m_glowMaterial != null)
				{
					m_glowMaterial.SetFloat("_Opacity", glowScale);
				}
			}
		}
		else if (!Application.isPlaying)
		{
			// Without angle scaling, edit mode keeps the scale at Size.
			transform.localScale = new Vector3(Size, Size, Size);
		}
	}
}
