using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI text that shows its localisation key in the current language. The localisation system is
/// pushed in once by the game (SetLocalisationSystem); without one a key shows as itself.
/// </summary>
public class ZalnoviaText : Text
{
    [SerializeField]
    private LocalisationKeysClass m_localisationKey = new LocalisationKeysClass();

    private static LocalisedString.LocalizationSystem m_localisationSystem;
    private static LocalisedString.LocalizationSystemKeyCheck m_localisationSystemKeyCheck;

    /// <summary>
    /// Setting a key other than None shows its text at once.
    /// </summary>
    public LocalisationKeys LocalisationKey
    {
        get { return m_localisationKey.Value; }
        set
        {
            m_localisationKey.Value = value;
            if (value != LocalisationKeys.None)
            {
                text = Localise(value);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
        if (m_localisationKey.Value != LocalisationKeys.None)
        {
            text = Localise(m_localisationKey.Value);
        }
    }

    public static void SetLocalisationSystem(LocalisedString.LocalizationSystem localisationSystem, LocalisedString.LocalizationSystemKeyCheck localisationSystemKeyCheck)
    {
        m_localisationSystem = localisationSystem;
        m_localisationSystemKeyCheck = localisationSystemKeyCheck;
    }

    /// <summary>
    /// The key's text, with {0}, {1}... filled from the arguments when there are any. A key the
    /// system does not hold gives the key itself.
    /// </summary>
    public static string Localise(LocalisationKeys key, params object[] args)
    {
        string id = key.ToString();
        string value = id;
        if (m_localisationSystem != null)
        {
            if (m_localisationSystemKeyCheck == null || m_localisationSystemKeyCheck(id))
            {
                value = m_localisationSystem(id);
            }
            else
            {
                Debug.LogWarning("[ZalnoviaText] - MISSING localised key " + id);
            }
        }
        return args.Length > 0 ? string.Format(value, args) : value;
    }
}
