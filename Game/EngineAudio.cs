/*
 * Mixes layered engine loops from a normalised rpm. Setup gathers the active DampedAudioSource
 * children under the on-load, off-load and ambient roots and gives each on-load clip an equal rpm
 * zone. The off-load and ambient layers are used only when their clip count matches, and their
 * clips pair with the on-load clips by index. Each Update runs in a fixed order. Load comes from
 * how far rpm leads a slowly damped copy, rpm is pushed into a ring buffer, and the ambient layer
 * reads a delayed, smoothed rpm from that buffer. Then every source's volume and pitch factor are
 * set from its position in its zone.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;

public class EngineAudio : MonoBehaviour
{
    /// <summary>
    /// Settings for the delayed ambient layer; both curves scale its volume, one read at the
    /// delayed rpm and one at engine load.
    /// </summary>
    [System.Serializable]
    public class AmbientModule
    {
        public Transform m_ambRoot;
        public float m_ambDelay = 2.0f;
        public AnimationCurve m_ambRpmVolume = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public AnimationCurve m_ambLoadVolume = AnimationCurve.Linear(0f, 1f, 1f, 1f);
    }
    
    /// <summary>
    /// k_loadScale multiplies the rpm lead into load, k_rpmSmoothing and k_ambSmoothing divide
    /// Time.deltaTime to form per-frame Lerp rates, k_crossFade is the zone fraction over which
    /// neighbouring clips blend, and k_bufferSize is the ring buffer length.
    /// </summary>
    private const float k_loadScale = 4.757f;
    private const float k_loadSmoothing = 0.25f;
    private const float k_rpmSmoothing = 2.50f;
    private const float k_ambSmoothing = 0.125f;
    private const float k_crossFade = 1.0f;
    private const int k_bufferSize = 25;

    [SerializeField, Range(0f,1f)]
    private float m_rpm;    // As a normalised quantity.
    /// <summary>
    /// Setting Rpm directly bypasses the gearing curve; values outside 0..1 are clamped.
    /// </summary>
    public float Rpm { get { return m_rpm; } set { m_rpm = Mathf.Clamp01(value); } }

    [SerializeField]
    private Transform m_onRoot;

    [SerializeField]
    private Transform m_offRoot;

    [SerializeField]
    private AnimationCurve m_gearing = AnimationCurve.Linear(0f,0f,1f,1f);

    [SerializeField]
    private AmbientModule m_ambientModule;

    /// <summary>
    /// Parallel lists: index i of each list is the clip for rpm zone i, taken in child order, so
    /// child 0 under each root plays the lowest zone.
    /// </summary>
    private List<DampedAudioSource> m_onSources = new List<DampedAudioSource>();
    private List<DampedAudioSource> m_offSources = new List<DampedAudioSource>();
    private List<DampedAudioSource> m_ambSources = new List<DampedAudioSource>();

    private float m_volumeOn = 1f;
    private float m_volumeOff;
    private float m_rpmThresh = 1.0f;
    private float m_load = 0.5f;
    public float EngineLoad { get { return m_load; } }
    /// <summary>
    /// Follows m_rpm slowly; the gap between the two is what produces load.
    /// </summary>
    private float m_dampedRpm;
    private float m_loadFac = 0.5f;
    private float m_volume = 1f;
    public float Volume { get { return m_volume; } set { m_volume = value; } }
    private float m_speed;
    /// <summary>
    /// Speed is clamped to 0..1 and mapped through m_gearing to rpm, so the default linear curve
    /// makes rpm equal speed.
    /// </summary>
    public float Speed { get { return m_speed; } set { m_speed = Mathf.Clamp01(value); Rpm = m_gearing.Evaluate(m_speed); } }

    private int m_clipCount;
    private bool m_hasOffload;
    private bool m_hasAmbient;

    private bool m_isSetup = false;

    /// <summary>
    /// Rpm as heard by the ambient layer: a buffered value from earlier frames, then smoothed.
    /// </summary>
    private float m_ambRpm;
    private int m_bufferIndex;
    private float m_sampleDelta = 0.1f;
    /// <summary>
    /// Ring buffer of recent rpm values, one written per Update, with m_bufferIndex pointing at the
    /// next slot to overwrite.
    /// </summary>
    private float[] m_buffer = new float[k_bufferSize];
    private float m_wetFactor = 1f;
    public float WetFactor { get { return m_wetFactor; } set { m_wetFactor = value; } }
    public float Delay { get { return m_ambientModule.m_ambDelay; } set { m_ambientModule.m_ambDelay = value; } }

    /// <summary>
    /// Start runs after the first OnEnable, so this only repeats Setup on later re-enables,
    /// rebuilding the lists in case child objects were toggled while disabled.
    /// </summary>
    private void OnEnable()
    {
        if (m_isSetup)
        {
            Setup();
        }
    }

    private void Start()
    {
        Setup();
    }

    private void Update()
    {
        CalculateEngineLoad();
        SampleRpm();
        CalculateAmbRpm();
        UpdateVolumeAndPitch();
    }

    private void Setup()
    {
        // m_clipCount comes from the on-load layer alone; the other layers are checked against it.
        PopulateAudioList(m_onRoot, m_onSources);
        m_clipCount = m_onSources.Count;
        m_hasOffload = false;
        m_hasAmbient = false;

        if (m_offRoot != null && m_offRoot.gameObject.activeSelf)
        {
            PopulateAudioList(m_offRoot, m_offSources);
            // A mismatch, including an empty off list, leaves offload off, so CalculateEngineLoad
            // keeps on-load at full volume and UpdateVolumeAndPitch never indexes m_offSources.
            m_hasOffload = m_clipCount == m_offSources.Count;
            if (!m_hasOffload && m_offSources.Count > 0)
            {
                Debug.LogError("ERROR! Offload Disabled! On and off clip count must be the same! " + m_clipCount + " != " + m_offSources.Count);
            }
        }

        // The off root is tested with activeSelf but the ambient root with activeInHierarchy, so
        // an ambient root under an inactive parent is skipped.
        if (m_ambientModule != null && m_ambientModule.m_ambRoot != null && m_ambientModule.m_ambRoot.gameObject.activeInHierarchy)
        {
            PopulateAudioList(m_ambientModule.m_ambRoot, m_ambSources);
            m_hasAmbient = m_clipCount == m_ambSources.Count;
            if (!m_hasAmbient && m_ambSources.Count > 0)
            {
                Debug.LogError("ERROR! Ambient Disabled! On and ambient clip count must be the same! " + m_clipCount + " != " + m_ambSources.Count);
            }
        }

        // Set up rpm zones
        if (m_clipCount > 1)
        {
            // With 4 clips each zone is 0.25 wide: clip 0 covers 0 to 0.25 and clip 3 covers 0.75
            // to 1. One or zero clips leave a single full-width zone.
            m_rpmThresh = 1.0f / m_clipCount;
        }
        else
        {
            m_rpmThresh = 1.0f;
        }

        if (m_hasAmbient)
        {
            // With the default 2 s delay this gives 2/25 = 0.08, above the 1/30 floor, so
            // CalculateAmbRpm looks back round(2/0.08) = 25 slots. It is computed only here, so
            // setting Delay later changes the offset without changing this value.
            m_sampleDelta = Mathf.Max(m_ambientModule.m_ambDelay / (float)k_bufferSize, (1f / 30f));
        }

        m_isSetup = true;
    }

    private void PopulateAudioList(Transform root, List<DampedAudioSource> audioList)
    {
        // Clearing first lets Setup run again on re-enable without duplicating entries.
        audioList.Clear();

        for (int i = 0; i < root.childCount; i++)
        {
            DampedAudioSource child = root.GetChild(i).GetComponent<DampedAudioSource>();

            // Only direct children that carry the component and are themselves active are taken;
            // deeper descendants are ignored.
            if (child != null && child.gameObject.activeSelf)
            {
                audioList.Add(child);
            }
        }
    }

    private void CalculateEngineLoad()
    {
        if (m_hasOffload)
        {
            // Mathf.Lerp clamps its factor; at 60 fps the factor is about 0.0067, so the damped
            // rpm takes seconds to catch up.
            m_dampedRpm = Mathf.Lerp(m_dampedRpm, m_rpm, Time.deltaTime / k_rpmSmoothing);
            // Example: rpm 0.6 against damped 0.5 gives 0.1 × 4.757 + 0.5 ≈ 0.976. Steady rpm
            // gives 0.5, and falling rpm pushes load below 0.5.
            m_load = Mathf.Clamp01(((m_rpm - m_dampedRpm) * k_loadScale) + 0.5f);
            // Load in 0..1 maps to a factor of 0.375..0.625, with steady rpm at 0.5.
            m_loadFac = 0.375f + (m_load * k_loadSmoothing);
            m_volumeOn = CurveUtils.SineInOut(Mathf.Clamp01(m_loadFac));
            // The off-load layer gets the complement, so on plus off volume is 1 before the zone
            // crossfade.
            m_volumeOff = 1.0f - CurveUtils.SineInOut(Mathf.Clamp01(m_loadFac));
        }
        else
        {
            // Without offload the on-load layer plays at full strength.
            m_volumeOn = 1.0f;
            m_volumeOff = 0.0f;
        }
    }

    private void UpdateVolumeAndPitch()
    {
        for (int i = 0; i < m_clipCount; i++)
        {
            float lowerRpmThresh = i * m_rpmThresh;
            float upperRpmThresh = (i + 1) * m_rpmThresh;

            // Position within clip i's zone; values outside 0..1 mean rpm lies in another zone.
            // With 4 clips at rpm 0.45, clip 1 gets (0.45 − 0.25)/0.25 = 0.8, clip 2 gets −0.2 and
            // clip 0 gets 1.8.
            float rpmFac = (m_rpm - lowerRpmThresh) / (upperRpmThresh - lowerRpmThresh);
            // Same position, computed from the delayed ambient rpm.
            float rpmAmbFac = (m_ambRpm - lowerRpmThresh) / (upperRpmThresh - lowerRpmThresh);

            float mixFac = 1.0f;
            float mixAmbFac = 1.0f;

            float rampOutThresh = 0.5f;
            float rampInThresh = 0.5f;

            // Determine if ramping in or out
            if (rpmFac > rampOutThresh && i < (m_clipCount - 1))
            {
                // Past its zone midpoint a clip fades out, except the top clip, which holds. Below
                // the midpoint it fades in, except clip 0. At rpm 0.45 with 4 clips, clip 1 (0.8)
                // gets 1 − SineInOut(0.3) and clip 2 (−0.2) gets SineInOut(0.3), the same curve
                // point. Clips further away clamp: clip 0 at 1.8 gets 1 − SineInOut(1).
                mixFac = 1.0f - CurveUtils.SineInOut(Mathf.Clamp01((rpmFac - rampOutThresh) / k_crossFade));
            }
            else if (rpmFac < rampInThresh && i > 0)
            {
                mixFac = CurveUtils.SineInOut(Mathf.Clamp01((rpmFac + rampInThresh) / k_crossFade));
            }

            // Final volume multiplies the load split, the zone crossfade and the master Volume;
            // the pitch factor gets the raw zone position, which can fall outside 0..1.
            m_onSources[i].Volume = m_volumeOn * mixFac * m_volume;
            m_onSources[i].SetPitchFactor(rpmFac);

            if (m_hasOffload)
            {
                // Off-load clip i shares the on-load clip's zone crossfade and pitch factor and
                // differs only by the load split.
                m_offSources[i].Volume = m_volumeOff * mixFac * m_volume;
                m_offSources[i].SetPitchFactor(rpmFac);
            }

            if (m_hasAmbient)
            {
                // Determine if ramping in or out
                if (rpmAmbFac > rampOutThresh && i < (m_clipCount - 1))
                {
                    mixAmbFac = 1.0f - CurveUtils.SineInOut(Mathf.Clamp01((rpmAmbFac - rampOutThresh) / k_crossFade));
                }
                else if (rpmAmbFac < rampInThresh && i > 0)
                {
                    mixAmbFac = CurveUtils.SineInOut(Mathf.Clamp01((rpmAmbFac + rampInThresh) / k_crossFade));
                }

                // The ambient layer alone is scaled by WetFactor and by its two curves, the rpm
                // curve being read at the delayed rpm.
                mixAmbFac *= m_wetFactor;
                float rpmAmbVol = m_ambientModule.m_ambRpmVolume.Evaluate(m_ambRpm);
                float ambLoadVol = m_ambientModule.m_ambLoadVolume.Evaluate(m_load);

                m_ambSources[i].Volume = mixAmbFac * m_volume * rpmAmbVol * ambLoadVol;
                m_ambSources[i].SetPitchFactor(rpmAmbFac);
            }
        }
    }

    private void SampleRpm()
    {
        if (m_hasAmbient)
        {
            // Runs every Update, so the buffer holds the last 25 frames whatever m_sampleDelta is.
            m_buffer[m_bufferIndex] = m_rpm;
            m_bufferIndex++;
            if (m_bufferIndex > (k_bufferSize - 1))
            {
                m_bufferIndex = 0;
            }
        }
    }

    private void CalculateAmbRpm()
    {
        if (m_hasAmbient)
        {
            // SampleRpm has already advanced the index, so the slot at m_bufferIndex was written
            // 25 updates ago. With the default offset of 25 the wrap brings sampleIndex back to
            // exactly that slot, so the ambient layer lags 25 frames.
            int sampleIndex = m_bufferIndex - Mathf.RoundToInt(m_ambientModule.m_ambDelay / m_sampleDelta);
            while (sampleIndex < 0)
            {
                sampleIndex += k_bufferSize;
            }

            float sample = m_buffer[sampleIndex];
            // At 60 fps the factor is about 0.13, smoothing the steps between buffered samples.
            m_ambRpm = Mathf.Lerp(m_ambRpm, sample, Time.deltaTime / k_ambSmoothing);
        }
    }
}
