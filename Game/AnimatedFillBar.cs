/*
 * Drives an image's fill amount from a progress value between two levels out of a maximum, every
 * frame and on inspector edits; 30 and 100 of 100 at progress 0.5 gives 0.65.
 */
using UnityEngine;

public class AnimatedFillBar : MonoBehaviour
{
    public int m_min;
    public int m_max = 100;
    public int m_startValue = 30;
    public int m_endValue = 100;
    [Range(0, 1)]
    [SerializeField]
    float m_progress = 0;
    [SerializeField]
    ZalnoviaImage m_fill;

    public Color Color
    {
        set
        {
            if (m_fill != null)
            {
                m_fill.color = value;
            }
        }
    }

    private void Update()
    {
        if (m_fill == null)
        {
            return;
        }
        m_fill.fillAmount = Mathf.Lerp((float)m_startValue / m_max, (float)m_endValue / m_max, m_progress);
    }

    private void OnValidate()
    {
        Update();
    }

}
