using System;
using System.Collections.Generic;
using UnityEngine;

public class HapticsManager : ZalnoviaSingleton<HapticsManager>
{
    /// <summary>
    /// Resolved once when the class is first touched; this chain goes through the Android Java
    /// bridge and only has a player activity to return on an Android device.
    /// </summary>
#if UNITY_ANDROID && !UNITY_EDITOR
    static readonly AndroidJavaObject vibrator = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
        .GetStatic<AndroidJavaObject>("currentActivity")
        .Call<AndroidJavaObject>("getSystemService", "vibrator");
#else
    static readonly AndroidJavaObject vibrator = null;
#endif

    private float m_timer = 0.0f;

    [SerializeField][Header("Android Vibration Settings - Miliseconds")]
    private long m_intensitySelectionChange = 100;
    [SerializeField]
    private long m_intensityLight = 100;
    [SerializeField]
    private long m_intensityMedium = 150;
    [SerializeField]
    private long m_intensityHeavy = 150;
    [SerializeField]
    private long m_intensitySuccess = 120;
    [SerializeField]
    private long m_intensityWarning = 150;
    [SerializeField]
    private long m_intensityFailure = 200;

    private List<RouterSubscription> m_subscriptions = new List<RouterSubscription>();

    /// <summary>
    /// The four feedback-generator hooks have empty bodies here, so every call to them from this
    /// class does nothing.
    /// </summary>
    void _instantiateFeedbackGenerator(int id) { }
    void _prepareFeedbackGenerator(int id) { }
    void _triggerFeedbackGenerator(int id, bool advanced) { }
    void _releaseFeedbackGenerator(int id) { }

    /// <summary>
    /// Subscribes to the global router on wake; every subscription added here is disposed in
    /// OnDestroy so no callback outlives the object.
    /// </summary>
    private void Awake()
    {
        ForEveryFeedbackType(_instantiateFeedbackGenerator);

        m_subscriptions.Add(EventRouter.Global.Subscribe(OnHapticFeedback, ZalnoviaUIEventCode.HapticFeedback));
        // An important driver finishing a race always gives a light impact, with no payload
        // needed.
        m_subscriptions.Add(EventRouter.Global.Subscribe(() => Vibrate(HapticFeedbackType.ImpactLight), F1EventCode.ImportantDriverFinished));
    }

    private void OnDestroy()
    {
        ForEveryFeedbackType(_releaseFeedbackGenerator);

        foreach (var sub in m_subscriptions)
            sub.Dispose();
        m_subscriptions.Clear();
    }

    /// <summary>
    /// Runs the action once for each of the seven real feedback types; None is left out on purpose.
    /// </summary>
    private void ForEveryFeedbackType(Action<int> action)
    {
        action((int)HapticFeedbackType.SelectionChange);
        action((int)HapticFeedbackType.ImpactHeavy);
        action((int)HapticFeedbackType.ImpactMedium);
        action((int)HapticFeedbackType.ImpactLight);
        action((int)HapticFeedbackType.Failure);
        action((int)HapticFeedbackType.Success);
        action((int)HapticFeedbackType.Warning);
    }

    /// <summary>
    /// The event payload must be a HapticFeedbackType; any other object makes the cast throw.
    /// </summary>
    private void OnHapticFeedback(Enum enumValue, object param)
    {
        var type = (HapticFeedbackType)param;
        Vibrate(type);
    }

    /// <summary>
    /// Intensity is a length in milliseconds. For example ImpactMedium at 150 asks the Android
    /// vibrator for 150 ms, and in the editor it sets m_timer to 0.15 s.
    /// </summary>
    private void Vibrate(HapticFeedbackType feedbackType)
    {
        if (feedbackType == HapticFeedbackType.None)
            return;

        var intensity = FeedbackTypeToIntensity(feedbackType);

        // A zero or negative intensity, from an unmapped type or an inspector value set to 0, only
        // logs a warning and never vibrates.
        if (intensity > 0)
        {
            // In the editor, Handheld.Vibrate takes no duration, so the length is kept in m_timer
            // instead.
            if (Application.isEditor)
            {
                m_timer = (intensity / 1000f);
                Handheld.Vibrate();
            }

            _triggerFeedbackGenerator((int)feedbackType, false);

            if (vibrator != null)
            {
                vibrator.Call("vibrate", intensity);
            }
        }
        else
        {
            Debug.LogWarning(string.Format("Trying to vibrate \"{0}\" with intensity of {1}, consider increasing the intensity or removing the vibrate calls", feedbackType, intensity));
        }
    }

    /// <summary>
    /// Types with no case here, None among them, map to 0, which Vibrate treats as no vibration.
    /// </summary>
    private long FeedbackTypeToIntensity(HapticFeedbackType feedbackType)
    {
        switch (feedbackType)
        {
            case HapticFeedbackType.SelectionChange:
                return m_intensitySelectionChange;
            case HapticFeedbackType.ImpactLight:
                return m_intensityLight;
            case HapticFeedbackType.ImpactMedium:
                return m_intensityMedium;
            case HapticFeedbackType.ImpactHeavy:
                return m_intensityHeavy;
            case HapticFeedbackType.Success:
                return m_intensitySuccess;
            case HapticFeedbackType.Warning:
                return m_intensityWarning;
            case HapticFeedbackType.Failure:
                return m_intensityFailure;
            default:
                return 0;
        }
    }
}
