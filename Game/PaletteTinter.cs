/*
 * Tints the MaskableGraphic on the same object with the Palette colour chosen by an EItemType,
 * both in play mode and in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes Awake run in the editor too, so tinted UI shows its colour while scenes are being edited.
/// </summary>
[ExecuteInEditMode]
public class PaletteTinter : MonoBehaviour
{
	[SerializeField] 
	private Palette.EItemType itemType;
	public Palette.EItemType ItemType
	{
		get { return itemType; }
		// Assigning a new value recolours at once.
		set 
		{ 
			itemType = value;

			UpdateColour();
		}
	}

	[SerializeField, Range(0.0f, 1.0f)] 
	private float alphaOverride = 1.0f;

	void Awake()
    {
        UpdateColour();
    }
    
    /// <summary>
    /// Play mode uses Game.Palette only once the Game singleton exists. Edit mode finds a Game in
    /// the scene and uses its LocalPalette. With no graphic or no palette, nothing changes;
    /// otherwise alphaOverride replaces the palette's alpha.
    /// </summary>
    private void UpdateColour()
    {
        MaskableGraphic image = GetComponent<MaskableGraphic>();
        Palette palette = null;
        
	    if (Application.isPlaying)
        {
		    if ( ZalnoviaSingleton<Game>.Exists )
			    palette = Game.Palette;
        }
        else
        {
            //Doesn't have an as-yet-initialised Game singleton in edit mode, have to do things more manually
            Game game = FindObjectOfType<Game>();
            if (game != null)
            {
                palette = game.LocalPalette;
            }
        }

		if (image != null && palette != null) 
		{
			Color color = palette.GetColor(itemType);
			color.a = alphaOverride;
			image.color = color;
		}
    }

	/// <summary>
	/// Unlisted rarities fall back to StarterCard instead of throwing.
	/// </summary>
	public static Palette.EItemType RarityToRarityItemType(Rarity rarity)
	{
		switch (rarity)
		{
			case Rarity.Common: return Palette.EItemType.CommonCard;
			case Rarity.Rare: return Palette.EItemType.RareCard;
			case Rarity.Epic: return Palette.EItemType.EpicCard;
            case Rarity.Starter: return Palette.EItemType.StarterCard;
        }

        return Palette.EItemType.StarterCard;
	}
}
