using System.Reflection;
using UnityEngine;

/// <summary>
/// The language the game shows its text in, and the localised text itself: the Localisation
/// asset in Resources, one column per language.
/// </summary>
public static class Language
{
    public class Settings
    {
        public string m_japaneseFontName = "Fonts/Japanese";
        public string m_koreanFontName = "Fonts/Korean";
        public string m_chineseCNFontName = "Fonts/ChineseSimplified";
        public string m_chineseTWFontName = "Fonts/ChineseTraditional";
    }

    public const string k_localisationResource = "Localisation";

    public static readonly Settings settings = new Settings();

    private static PropertyInfo s_column = typeof(LocalisationData).GetProperty("EN");
    private static Localisation s_localisation;

    /// <summary>
    /// Switches to a language by its code ("en", "fr", "zh_cn"...); an unknown code keeps the
    /// current language.
    /// </summary>
    public static void SwitchLanguage(string code)
    {
        PropertyInfo column = typeof(LocalisationData).GetProperty(code.Replace("_", "").Replace("-", "").ToUpperInvariant());
        if (column != null && column.PropertyType == typeof(string))
        {
            s_column = column;
        }
        else
        {
            Debug.LogWarning("[Language] - Unknown language " + code);
        }
    }

    /// <summary>
    /// The text of the key in the current language, or null when the key is not there.
    /// </summary>
    public static string Find(string key)
    {
        if (s_localisation == null)
        {
            s_localisation = Resources.Load<Localisation>(k_localisationResource);
        }
        if (s_localisation == null || string.IsNullOrEmpty(key))
        {
            return null;
        }
        foreach (LocalisationData data in s_localisation.dataArray)
        {
            if (data.Key == key)
            {
                return (string)s_column.GetValue(data) ?? data.EN;
            }
        }
        return null;
    }
}
