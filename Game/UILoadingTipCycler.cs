/*
 * Picks one tip at startup from a localised string that holds tips separated by newlines, and
 * writes it, trimmed, to whichever of the two text components is assigned.
 */
using UnityEngine;

public class UILoadingTipCycler : MonoBehaviour
{
    [SerializeField] private ZalnoviaText m_zalnoviaText = null;
    [SerializeField] private ZalnoviaTextPro m_zalnoviaTextPro = null;
    [SerializeField] private LocalisationKeysClass m_localisationKey = null;

    private void Start()
    {
        string[] tips = Game.Localise(m_localisationKey.Value).Split('\n');

        string randomTip = string.Empty;

        if (tips.Length > 0)
        {            
            // Trim any surrounding whitespace
            randomTip = tips[Random.Range(0, tips.Length - 1)].Trim();
        }

        // Either target may be unassigned, so each is checked separately.
        if (m_zalnoviaText != null)
        {
            m_zalnoviaText.text = randomTip;
        }

        if (m_zalnoviaTextPro != null)
        {
            m_zalnoviaTextPro.text = randomTip;
        }
    }
}
