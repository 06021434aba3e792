using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trail left behind the object as it moves, as a line through the points it passed, in one
/// colour.
/// </summary>
public class SplineTrailRenderer : MonoBehaviour
{
    [SerializeField] private float m_maxLength = 60f;
    [SerializeField] private float m_segmentLength = 1f;

    public Color vertexColor = Color.white;

    [NonSerialized] private readonly List<Vector3> m_points = new List<Vector3>();
    [NonSerialized] private float m_length;

    public void Clear()
    {
        m_points.Clear();
        m_length = 0f;
    }

    private void LateUpdate()
    {
        Vector3 position = transform.position;
        if (m_points.Count > 0)
        {
            float step = Vector3.Distance(m_points[m_points.Count - 1], position);
            if (step < m_segmentLength)
            {
                return;
            }
            m_length += step;
        }
        m_points.Add(position);

        // The oldest points go once the trail is longer than its length.
        while (m_points.Count > 2 && m_length > m_maxLength)
        {
            m_length -= Vector3.Distance(m_points[0], m_points[1]);
            m_points.RemoveAt(0);
        }
    }
}
