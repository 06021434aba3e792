/*
 * Picks a CanvasScaler match value from the screen's aspect ratio and applies it to the canvases
 * of every screen announced through the global event router. Awake sorts the settings and chooses
 * one for the current screen size, Start subscribes to ScreenCreated only if one matched, and
 * OnDestroy disposes the subscription.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AspectRatioAdjuster : MonoBehaviour
{
    [System.Serializable]
    public class AspectRatioSetting
    {
        [Tooltip("Only used to display in Editor")]
        public string Name = string.Empty;

        [Tooltip("Ratio of WIDTH to HEIGHT. So a screen with 1920x1080 will be 1.7, which is 16:9")]
        public float MinAspectRatio = 1f;

        [Range(0, 1f)]
        [Tooltip("If the screen's aspect ratio is equal or greater to the above value, the Canvas will get this setting")]
        public float UnityCanvasScaleMatch = 1f;
    }

    [SerializeField] private List<AspectRatioSetting> m_settings = new List<AspectRatioSetting>();

    private AspectRatioSetting m_screenAspectRatioSetting;

    private RouterSubscription m_routerSubscription;

    private void Awake()
    {
        // Descending order matters because GetSettings returns the first threshold met; unsorted,
        // a lower threshold earlier in the list would shadow a higher one.
        m_settings.Sort((a, b) => b.MinAspectRatio.CompareTo(a.MinAspectRatio));
        m_screenAspectRatioSetting = GetSettings();
    }

    private void Start()
    {
        if (m_screenAspectRatioSetting != null)
        {
            // With no matching setting there is no subscription, so OnScreenCreated never reaches
            // SetScreenCavasScalerMatch with a null setting.
            m_routerSubscription = EventRouter.Global.Subscribe(OnScreenCreated, ZalnoviaUIEventCode.ScreenCreated);
        }
    }

    private void OnDestroy()
    {
        if (m_routerSubscription != null)
        {
            m_routerSubscription.Dispose();
        }
        m_routerSubscription = null;
    }

    private void OnScreenCreated(System.Enum enumValue, object parameter)
    {
        // Parameters that are not screens are ignored.
        var screen = parameter as ZalnoviaScreenBase;
        if (screen != null)
        {
            SetScreenCavasScalerMatch(screen);
        }
    }

    public void SetScreenCavasScalerMatch(ZalnoviaScreenBase screen)
    {
        var canvases = screen.Canvases;
        foreach (var canvas in canvases)
        {
            var canvasScaler = canvas.GetComponent<CanvasScaler>();
            if (canvasScaler != null)
            {
                canvasScaler.matchWidthOrHeight = m_screenAspectRatioSetting.UnityCanvasScaleMatch;
            }
        }
    }

    public AspectRatioSetting GetSettings()
    {
        return GetSettings(Screen.width, Screen.height);
    }

    public AspectRatioSetting GetSettings(int screenWidth, int screenHeight)
    {
        // Get the height:width ratio so that it works with any orientation
        float aspectRatio = screenWidth <= screenHeight ? (float)screenHeight / (float)screenWidth : (float)screenWidth / (float)screenHeight;

        // Find a setting for the aspect ratio
        foreach (var setting in m_settings)
        {
            // Example: thresholds 2.0, 1.7 and 1.3 with a ratio of 1.78 return the 1.7 entry; a
            // ratio below every threshold returns null.
            if (aspectRatio >= setting.MinAspectRatio)
            {
                return setting;
            }
        }

        return null;
    }
}
