/*
 * Renders this object's camera once on demand: at Awake, on the global TakePlayerCarScreenshot
 * event, and whenever the assigned livery changes. OnDestroy removes both hooks.
 */
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
public class PlayerCarToRenderTexture : MonoBehaviour
{
    [SerializeField] private CarLivery m_carLivery;

    private Camera m_camera;
	private RouterSubscription m_screenshotSubscriber;

	private void Awake()
	{
        m_camera = GetComponent<Camera>();
		m_screenshotSubscriber = EventRouter.Global.Subscribe( TakeCarScreenshot, F1EventCode.TakePlayerCarScreenshot);
        if (m_carLivery != null)
        {
            m_carLivery.OnChange.AddListener(TakeCarScreenshot);
        }        

        TakeCarScreenshot();
    }

    private void OnDestroy()
	{
		if (m_carLivery != null)
		{
			m_carLivery.OnChange.RemoveListener(TakeCarScreenshot);
		}
		if (m_screenshotSubscriber == null)
		{
			return;
		}
		m_screenshotSubscriber.Dispose();
		m_screenshotSubscriber = null;
	}

	public void TakeCarScreenshot()
	{
		// Deactivating the GameObject stops the camera from drawing in normal frames; the bloom
		// mask override is 1 only around the manual Render.
		gameObject.SetActive(false);
		
		Shader.SetGlobalFloat(ShaderConsts.k_bloomMaskOverrideFloatProperty, 1.0f);
		m_camera.Render();				
        Shader.SetGlobalFloat(ShaderConsts.k_bloomMaskOverrideFloatProperty, 0.0f);
    }

}
