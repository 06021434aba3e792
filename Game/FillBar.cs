/*
 * Draws a bar segment by setting the fill image's horizontal anchors to where two values fall
 * between a min and a max. It recalculates every frame, in edit mode too, so an Animator moving
 * m_lerp grows the segment from start toward end.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class FillBar : MonoBehaviour
{
    [SerializeField] private ZalnoviaImage m_fill;

    [SerializeField] private float m_min;
    [SerializeField] private float m_max;
    [SerializeField] private float m_fillStart;
    [SerializeField] private float m_fillMax;
        

    /// <summary>
    /// Cached lazily on the first update that has a fill image.
    /// </summary>
    RectTransform m_rect;

    [Tooltip("Use this slider to update the value using an Animator")]
    [Range(0, 1)]
    [SerializeField] private float m_lerp = 1f;

    public void ShowDelta(float min, float max, float fillStart, float fillEnd)
    {
        m_min = min;
        m_max = max;
        m_fillStart = fillStart;
        m_fillMax = fillEnd;
        updateRect();
    }

    public Color Color
    {
        get
        {
            if (m_fill != null)
            {
                return m_fill.color;
            }
            return Color.white;
        }

        set
        {
            if (m_fill != null)
            {
                m_fill.color = value;
            }
        }
    }

    void Update()
    {
        updateRect();
    }

    void updateRect()
    {
        if (m_fill == null) return;

        if (m_rect == null) m_rect = m_fill.GetComponent<RectTransform>();

        // InverseLerp clamps to 0..1. For example, min 0, max 200, fillStart 50 and fillMax 150
        // give 0.25 and 0.75, and with m_lerp at 0.5 the end becomes 0.5.
        float start = Mathf.InverseLerp(m_min, m_max, m_fillStart);
        float end = Mathf.InverseLerp(m_min, m_max, m_fillMax);

        end = Mathf.Lerp(start, end, m_lerp);

        // The vertical anchors stay at 0 and 1, so the segment spans the full height of its
        // parent.
        m_rect.anchorMin = new Vector2(start, 0);
        m_rect.anchorMax = new Vector2(end, 1f);

    }
}
