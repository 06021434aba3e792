/*
 * Turns its game object off on wake when the current quality level index is below m_minimumPower.
 */
using UnityEngine;

public class DeactivateOnLowPower : MonoBehaviour
{
    public int m_minimumPower;

    void Awake()
    {
        Deactivate();
    }

    void Deactivate()
    {
        if (QualitySettings.GetQualityLevel() < m_minimumPower)
        {
            gameObject.SetActive(false);
        }
    }
}
