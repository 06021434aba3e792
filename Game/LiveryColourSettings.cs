/*
 * One paint colour: its material, an ID used for saving and server exchange, and a UI swatch
 * colour. Create assigns a new GUID and takes the swatch from the material.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "F1/Liveries/Colour Settings")]
public class LiveryColourSettings : ScriptableObject
{
    public string Id;

    public Material Material;

    public Color UIColour;

    public static LiveryColourSettings Create(Material material)
    {
        LiveryColourSettings settings = CreateInstance<LiveryColourSettings>();
        settings.Id = System.Guid.NewGuid().ToString();
        settings.Material = material;
        settings.SetColourFromMaterial();
        return settings;
    }

    /// <summary>
    /// Reads _PaintDiffuseColorF0; with no material, UIColour is left unchanged.
    /// </summary>
    public void SetColourFromMaterial()
    {
        if (Material != null)
        {
            UIColour = Material.GetColor("_PaintDiffuseColorF0");
        }
    }
}
