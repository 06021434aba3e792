/*
 * Describes a decal set or a complete livery with its material, icon, colour presets and GUID Id,
 * plus IsOwned and Price set from server data.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "F1/Liveries/Livery Settings")]
public class LiverySettings : ScriptableObject
{
    public string Id;

    public Material Material;

    public Sprite Icon;

    public List<LiveryColourPreset> Presets;

    /// <summary>
    /// Auto-properties, so Unity does not save them with the asset.
    /// </summary>
    public bool IsOwned { get; set; }
    public int Price { get; set; }

    public static LiverySettings Create(Material material)
    {
        LiverySettings settings = CreateInstance<LiverySettings>();
        settings.Id = System.Guid.NewGuid().ToString();
        settings.Material = material;
        settings.name = material.name;
        return settings;
    }
}
