/*
 * Lists every complete livery, decal set, colour and colour preset, plus a default livery. It
 * offers ID lookups and a random colour pick, which CarLivery and LiveriesManager use.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "F1/Liveries/Database")]
public class LiveriesDatabase : ScriptableObject
{
    /// <summary>
    /// Asset folders for each category; nothing in this class reads them.
    /// </summary>
    public const string decalsPath = "Assets/Art/Liveries/Decals";
    public const string coloursPath = "Assets/Art/Liveries/Colours";
    public const string completePath = "Assets/Art/Liveries/Complete";
    public const string presetsPath = "Assets/Art/Liveries/Presets";

    [Header("Settings")]
    [Tooltip("New players, or players without a livery, will be assigned this")]
    public CarLivery DefaultLivery = default;

    [Header("Data")]
    public LiverySettings[] CompleteLiveries = default;
    public LiverySettings[] Decals = default;
    public LiveryColourSettings[] Colours = default;
    public LiveryColourPreset[] Presets = default;

    /// <summary>
    /// Matches by Unity instance ID, so only the same asset counts, not another asset with an equal
    /// Id; null gives false.
    /// </summary>
    public bool IsCompleteLivery(LiverySettings settings)
    {
        if (settings == null)
        {
            return false;
        }

        foreach (var livery in CompleteLiveries)
        {
            if (livery.GetInstanceID() == settings.GetInstanceID())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Searches complete liveries before plain decals, so a complete livery wins when both share an
    /// Id; an empty or unknown ID gives null.
    /// </summary>
    public LiverySettings GetLivery(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            foreach (var complete in CompleteLiveries)
            {
                if (complete.Id == id)
                {
                    return complete;
                }
            }

            foreach (var decal in Decals)
            {
                if (decal.Id == id)
                {
                    return decal;
                }
            }
        }
        return null;
    }

    public LiveryColourSettings GetColour(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            foreach (var colour in Colours)
            {
                if (colour.Id == id)
                {
                    return colour;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Picks uniformly over all colours and needs at least one entry in Colours.
    /// </summary>
    public LiveryColourSettings GetRandomColour()
    {
        return Colours[Random.Range(0, Colours.Length)];
    }

}
