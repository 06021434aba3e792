using System;
using UnityEngine;

[Serializable]
public class LocalisedString
{
    #region Constructors
    
    // An empty constructor is required for Unity serialization.
    public LocalisedString(){}
        
    public LocalisedString(string text)
    {
        m_text = text;
    }
    #endregion

    #region System and string definitions

    public delegate string LocalizationSystem(string key);

    public delegate bool LocalizationSystemKeyCheck(string key);

    #endregion
    
    #region Value variables
    [SerializeField]
    [Multiline]
    string m_text;

    [SerializeField]
    bool m_isLocalised;

    static LocalizationSystem m_localisationSystem;
    
    static LocalizationSystemKeyCheck m_localisationSystemKeyCheck;

    [SerializeField]
    LocalisationKeysClass m_localisationKey = new LocalisationKeysClass();
    #endregion
    
    #region Value Accessors

    public string Value => GetValue();
    #endregion
    
    #region Getters

    // Optional localisationParameters that can be used to fill {0}/{1}, etc. string parms.
    public string GetValue(params string[] localisationParameters)
    {
        // When not localised, m_text itself is the format string.
        var val = m_text;
        
        if (m_isLocalised)
        {
            var localisationId = string.Empty;

            // Attempt to use key value first
            if (m_localisationKey.Value != LocalisationKeys.None && m_localisationKey.Value != LocalisationKeys.Custom)
            {
                localisationId = m_localisationKey.Value.ToString();
            }

            // Do Zalnovia Key exist check
            if (ZalnoviaCore.LocaliseKeyExists(localisationId))
            { 
                val = ZalnoviaCore.Localise(localisationId);
            }
            else
            {
                // A missing key makes the key itself the format string, so the id shows on screen.
                Debug.LogWarning($"[{nameof(LocalisedString)}] - MISSING localised key {localisationId} - {m_text}");
                //return the key instead
                val = localisationId;
            }
        }
        
        // string.Format throws if val is null, if it has a placeholder index beyond the parameters
        // given, or if it has unpaired braces. Literal braces must be doubled.
        return string.Format(val, localisationParameters);
    }
    #endregion

    /// <summary>
    /// Stored statically, so it is shared by every instance and replaces any earlier pair.
    /// </summary>
    public static void SetLocalisationSystem(LocalizationSystem localisationSystem, LocalizationSystemKeyCheck localisationSystemKeyCheck)
    {
        m_localisationSystem = localisationSystem;
        m_localisationSystemKeyCheck = localisationSystemKeyCheck;
    }

    // Handles the undefined case where no localisation system has been pushed.
    static bool doesLocaliseKeyExist(string key)
    {
        if (m_localisationSystemKeyCheck != null)
        {
            return m_localisationSystemKeyCheck(key);
        }
        return false;
    }

    // Handles the undefined case where no localisation system has been pushed.
    static string localise(string key)
    {
        if (m_localisationSystem != null)
        {
            return m_localisationSystem (key);
        }
        return key;
    }

    #region Conversion operators
    
    // Allows LocalisedString = "string"; to be used.
    public static implicit operator LocalisedString(string text)
    {
        return new LocalisedString(text);
    }

    // Allows string = LocalisedString to be used.
    public static implicit operator string(LocalisedString localisesdString)
    {
        // Converting a null LocalisedString throws NullReferenceException. This path passes no
        // format parameters.
        return localisesdString.Value;
    }
    #endregion
}
