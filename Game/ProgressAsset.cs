/*
 * Counts progress through a fixed number of steps set on the asset, reporting the completed
 * fraction after each step and signalling completion.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "F1/Progress Asset")]
public class ProgressAsset : ScriptableObject
{
    public Action<float> OnValueChanged;
    public Action OnComplete;

    public int Steps { get { return m_steps; } }
    public float Progress { get { return (float) m_currentStep / m_steps; } }

    [SerializeField] private string m_description;
    [SerializeField] private int m_steps;
    private int m_currentStep;

    /// <summary>
    /// The count stops at m_steps, and every call at or past the end raises OnComplete again. With
    /// 4 steps, the third call reports 0.75.
    /// </summary>
    public void NextStep()
    {
        m_currentStep = Math.Min(m_currentStep + 1, m_steps);
        if (OnValueChanged != null)
            OnValueChanged(Progress);

        if(m_currentStep >= m_steps)
        {
            if (OnComplete != null)
                OnComplete();
        }
    }

    public void Reset()
    {
        m_currentStep = 0;
    }
}
