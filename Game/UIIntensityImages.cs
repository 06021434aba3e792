/*
 * Shows an intensity as a row of level objects: the first N are active and the rest inactive,
 * starting from the inspector default.
 */
using UnityEngine;

public class UIIntensityImages : MonoBehaviour
{
    [Range(0, 1)]
    [SerializeField] private float m_default;
    [SerializeField] private GameObject[] m_levels;

    private void Awake()
    {
        SetIntensityNormalised(m_default);
    }

    public void SetIntensityNormalised(float intensity)
    {
        intensity = Mathf.Clamp01(intensity);

        // A normalised value maps to Length+1 bands. With 3 levels, 0.5 gives floor(2.0)=2 active
        // levels, and 1.0 gives 4, which is clamped to 3.
        SetIntensity(Mathf.FloorToInt(intensity * (m_levels.Length + 1)));
    }

    public void SetIntensity(int intensity)
    {
        intensity = Mathf.Clamp(intensity, 0, m_levels.Length);

        for (int i = 0; i < m_levels.Length; ++i)
        {
            m_levels[i].SetActive(i < intensity);
        }
    }
}
