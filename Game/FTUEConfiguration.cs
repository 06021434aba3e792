/*
 * Holds the settings for the first-time user experience: the training race and easy race configs,
 * the race slow-down and speed-up curves and durations, the camera and tyre thresholds, and an
 * ordered array of step configs. Each step lookup scans m_steps by Id and returns the first match.
 * The first and last steps are found by their array position, and a failed resume lookup falls
 * back to the first step.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "F1/FTUE Configuration")]
public class FTUEConfiguration : ScriptableObject
{
    public const float kDelayBeforeShowingGesture = 0.5f;

    [SerializeField]
    [Header("Training Race")]
    [Tooltip("The config file for the first training race (handholdy one)")]
    private LocalRaceConfig m_trainingRace;

    [Tooltip("The easing curve for slowing down the race")]
    [SerializeField]
    private AnimationCurve m_slowDownRaceCurve;

    [Tooltip("The easing curve for speeding the race back up")]
    [SerializeField]
    private AnimationCurve m_speedUpRaceCurve;

    [SerializeField]
    [Header("Easy Races")]
    [Tooltip("A list of easy race config files - the length of this list is also how many easy races there will be")]
    private LocalRaceConfig[] m_easyRaces;

    [Tooltip("The actual FTUE steps")]
    [SerializeField]
    [Header("Steps")]
    private FTUEStepConfig[] m_steps;

    [SerializeField]
    [Tooltip("Number of laps in the FTUE practice race")]
    private int m_practiceRaceLaps = 3;

    [SerializeField]
    [Tooltip("Rotation (in degrees) needed by the player to advance to the next step")]
    private float m_cameraRotationRequired = 45;

    [SerializeField]
    [Tooltip("Zoom amount (in Unity units) needed by the player to advance to the next step")]
    private float m_cameraZoomRequired = 50;

    [SerializeField]
    [Range(0, 1)]
    [Tooltip("When tyre wear goes below this level, the appropriate FTUE step will show")]
    private float m_tyreConditionPitStopTrigger = 0.5f;

    [SerializeField]
    [Tooltip("How long it takes to slow down the race")]
    [Header("Race Slow Motion Settings")]
    private float m_slowDownRaceDuration = 1;

    [Tooltip("How long it takes to speed up the race")]
    [SerializeField]
    private float m_speedUpRaceDuration = 1;

    public LocalRaceConfig TrainingRaceConfig => m_trainingRace;
    public LocalRaceConfig[] EasyRaceConfigs => m_easyRaces;
    public int FTUEPracticeRaceLaps => m_practiceRaceLaps;
    public float TyreConditionPitStopTrigger => m_tyreConditionPitStopTrigger;
    public float CameraRotationRequired => m_cameraRotationRequired;
    public float CameraZoomRequired => m_cameraZoomRequired;
    public float SlowDownRaceDuration => m_slowDownRaceDuration;
    public AnimationCurve SlowDownRaceCurve => m_slowDownRaceCurve;
    public float SpeedUpRaceDuration => m_speedUpRaceDuration;
    public AnimationCurve SpeedUpRaceCurve => m_speedUpRaceCurve;
    /// <summary>
    /// A null array counts as zero easy races.
    /// </summary>
    public int NumberOfEasyRaces => (EasyRaceConfigs == null) ? 0 : EasyRaceConfigs.Length;

    /// <summary>
    /// Requires m_steps to be non-empty. Because the lookup goes by Id, an earlier step with the
    /// same Id would be returned in place of element 0.
    /// </summary>
    public FTUEStepConfig GetFirstStep()
    {
        return GetStep(m_steps[0].Id);
    }

    public FTUEStepConfig GetLastStep()
    {
        return GetStep(m_steps[m_steps.Length - 1].Id);
    }

    public bool IsFirstStep(string stepId)
    {
        return m_steps[0].Id == stepId;
    }

    public bool IsLastStep(string stepId)
    {
        return m_steps[m_steps.Length - 1].Id == stepId;
    }

    /// <summary>
    /// Linear scan where the first matching Id wins; returns null when no step matches.
    /// </summary>
    public FTUEStepConfig GetStep(string id)
    {
        foreach (var step in m_steps)
        {
            if (step.Id == id)
            {
                return step;
            }
        }

        return null;
    }

    /// <summary>
    /// If step "B" has the resume Id "A", this returns step A. It returns the first step when
    /// stepId is unknown or its resume Id matches no step.
    /// </summary>
    public FTUEStepConfig GetStepResumePoint(string stepId)
    {
        var step = GetStep(stepId);
        FTUEStepConfig prevStep = null;

        if (step != null)
        {
            prevStep = GetStep(step.ResumeStepId);
        }

        if (prevStep == null)
        {
            prevStep = GetFirstStep();
        }

        return prevStep;
    }

    /// <summary>
    /// Copies the Ids in array order, so index i matches m_steps[i].
    /// </summary>
    public string[] GetStepIds()
    {
        var output = new string[m_steps.Length];
        for (int i = 0; i < m_steps.Length; i++)
        {
            output[i] = m_steps[i].Id;
        }

        return output;
    }
}
