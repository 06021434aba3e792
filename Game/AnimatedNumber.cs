/*
 * Displays a number interpolated between a start and an end value by a 0–1 factor, usually driven
 * by an Animator through LerpValue. Update recomputes the value each frame and, only when it
 * changes, formats it with m_format and writes it to any label present. A sound is routed through
 * the global event router only while the factor rises. SetStartEnd changes the range at runtime
 * and refreshes the text at once.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Shows a value lerped between start and end values by the slider, writing it to whichever of
/// ZalnoviaText and ZalnoviaTextPro sits on the same object.
/// </summary>
public class AnimatedNumber : MonoBehaviour
{
    [SerializeField] private float m_startValue;
    [SerializeField] private float m_endValue;
    [Tooltip("Use this slider to update the value using an Animator")]
    [Range(0, 1f)]
    [SerializeField] private float m_lerp;

    [Header("Sounds")]
    [SerializeField] private SoundClipNamesClass m_soundWhenNumberChange;
    [SerializeField] private SoundClipNamesClass m_soundWhenReachTarget;

    /// <summary>
    /// Composite format string with the value as argument 0, so a pattern such as "{0:N0}" controls
    /// digits and grouping.
    /// </summary>
    public string m_format = "{0}";

    public float StartValue
    {
        get { return m_startValue; }
    }

    public float EndValue
    {
        get { return m_endValue; }
    }

    public SoundClipNames SoundWhenChange
    {
        get { return m_soundWhenNumberChange.Value; }
        set { m_soundWhenNumberChange.Value = value; }
    }

    public SoundClipNames SoundWhenReachTarget
    {
        get { return m_soundWhenReachTarget.Value; }
        set { m_soundWhenReachTarget.Value = value; }
    }

    // Used by the Animator
    public float LerpValue
    {
        get { return m_lerp; }
        set { m_lerp = value; }
    }

    public float CurrentValue
    {
        get { return m_currentValue; }
        set { m_currentValue = value; }
    }

    private ZalnoviaText m_label;
    private ZalnoviaTextPro m_labelPro;
    private float m_currentValue;
    /// <summary>
    /// Factor at the last text change; Update compares against it so sounds play only while the
    /// factor rises, not when it falls.
    /// </summary>
    private float m_previousLerp;

    private void Awake()
    {
        m_label = GetComponent<ZalnoviaText>();
        m_labelPro = GetComponent<ZalnoviaTextPro>();
        // Sends the serialized range through SetStartEnd so the label is correct before the first
        // Update.
        SetStartEnd(m_startValue, m_endValue);
    }

    public void SetStartEnd(float startValue, float endValue)
    {
        m_startValue = startValue;
        m_endValue = endValue;
        m_currentValue = GetLerpedValue();
        UpdateText(string.Format(m_format, m_currentValue));
    }

    private void Update()
    {
        float newValue = GetLerpedValue();
        // Skips work when the shown value has not moved, e.g. rounding keeps both 3.1 and 3.4 at
        // 3.
        if (!Mathf.Approximately(newValue, m_currentValue))
        {
            m_currentValue = newValue;
            if (m_lerp > m_previousLerp)
            {
                PlayValueChangedSound();
            }

            m_previousLerp = m_lerp;
            UpdateText(string.Format(m_format, m_currentValue));
        }
    }

    private float GetLerpedValue()
    {
        float value = Mathf.Lerp(m_startValue, m_endValue, m_lerp);
        // When both ends are whole numbers the result is rounded, so 0 to 10 at factor 0.34 shows
        // 3 instead of 3.4; a fractional end keeps the raw value.
        if (Mathf.Approximately(m_startValue % 1, 0) &&
            Mathf.Approximately(m_endValue % 1, 0))
        {
            value = Mathf.Round(value);
        }
        return value;
    }

    private void PlayValueChangedSound()
    {
        // Always play a sound when reaching the target number
        if (Mathf.Approximately(m_currentValue, m_endValue))
        {
            // On reaching the end the target clip takes priority, the change clip is the fallback,
            // and if both are None nothing plays.
            if (m_soundWhenReachTarget.Value != SoundClipNames.None)
            {
                // Play the sound defined in the Inspector
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, m_soundWhenReachTarget.Value);
            }
            else if (m_soundWhenNumberChange.Value != SoundClipNames.None)
            {
                // Play the sound defined in the Inspector
                EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, m_soundWhenNumberChange.Value);
            }
        }
        // Only play a sound if the number changed
        else if (m_soundWhenNumberChange.Value != SoundClipNames.None)
        {
            // Play the sound defined in the Inspector
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, m_soundWhenNumberChange.Value);
        }
    }

    private void UpdateText(string text)
    {
        // Either, both or neither label component may exist; each one present gets the same text.
        if (m_label != null)
        {
            m_label.text = text;
        }
        if (m_labelPro != null)
        {
            m_labelPro.text = text;
        }
    }
}
