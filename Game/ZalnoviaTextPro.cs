using TMPro;
using UnityEngine;

/// <summary>
/// TextMesh Pro text that, when marked localised, shows its localisation key in the current
/// language as it starts. Code that sets the text itself first clears IsLocalised.
/// </summary>
public class ZalnoviaTextPro : TextMeshProUGUI
{
    [SerializeField]
    private bool m_isLocalised;

    [SerializeField]
    private LocalisationKeysClass m_localisationKey = new LocalisationKeysClass();

    public bool IsLocalised
    {
        get { return m_isLocalised; }
        set { m_isLocalised = value; }
    }

    protected override void Start()
    {
        base.Start();
        if (m_isLocalised && m_localisationKey.Value != LocalisationKeys.None)
        {
            text = ZalnoviaText.Localise(m_localisationKey.Value);
        }
    }
}
