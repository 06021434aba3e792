/*
 * Holds one car's paint choice as a decal set plus three colour slots, and builds one runtime
 * material from them. Each property setter and bulk setter (SetFromOtherLivery, SetFromGuids,
 * SetPresetColours, the Randomise methods) stores its selection and then calls
 * UpdateFinalMaterial. UpdateFinalMaterial creates the material from the car paint shader on first
 * use. It then either copies a complete livery's material as a whole, or fills empty slots from
 * the database and merges the decal and colour materials through CrunchLiveryMaterial. OnChange
 * listeners are told after every rebuild, and the database must be assigned before any rebuild,
 * lookup or randomise call.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "F1/Liveries/Car Livery")]
public class CarLivery : ScriptableObject
{
    public const string kShader = "Zalnovia/Car Paint";

    /// <summary>
    /// Source for ID lookups, random colours, the default livery and for telling complete liveries
    /// from plain decal sets; HasPresetLivery, SetFromGuids and the Randomise methods read it
    /// directly.
    /// </summary>
    [SerializeField] LiveriesDatabase m_database = default;
    
    [SerializeField, Header("Materials")]
    LiverySettings m_liveryDecals = default;
    [SerializeField]
    LiveryColourSettings m_colourPrimary = default;
    [SerializeField]
    LiveryColourSettings m_colourSecondary = default;
    [SerializeField]
    LiveryColourSettings m_colourTertiary = default;

    /// <summary>
    /// Runtime material created on the first rebuild and reused afterwards; later rebuilds
    /// overwrite its properties instead of allocating a new one.
    /// </summary>
    UnityEngine.Material m_final;

    public Material DecalsMaterial => m_liveryDecals?.Material;
    public Material ColourPrimaryMaterial => m_colourPrimary?.Material;
    public Material ColourSecondaryMaterial => m_colourSecondary?.Material;
    public Material ColourTertiaryMaterial => m_colourTertiary?.Material;

    /// <summary>
    /// True when the current decal set is one of the database's CompleteLiveries, matched by
    /// instance ID; such a set supplies the whole material and the three colours are then ignored
    /// when building it.
    /// </summary>
    public bool HasPresetLivery => m_database.IsCompleteLivery(m_liveryDecals);

    /// <summary>
    /// Joins the four IDs with underscores, e.g. decals "a", primary "b", no secondary and tertiary
    /// "d" give "a_b__d"; a missing colour leaves an empty segment.
    /// </summary>
    public string Hash => $"{m_liveryDecals.Id}_{m_colourPrimary?.Id}_{m_colourSecondary?.Id}_{m_colourTertiary?.Id}";

    UnityEngine.Events.UnityEvent m_onChange;
    /// <summary>
    /// Created lazily so callers can subscribe before any rebuild has run.
    /// </summary>
    public UnityEngine.Events.UnityEvent OnChange
    {
        get
        {
            if (m_onChange == null)
            {
                m_onChange = new UnityEngine.Events.UnityEvent();
            }

            return m_onChange;
        }
    }

    /// <summary>
    /// Most recent owned decal set assigned through Decals, used by ResetToLastOwned to return from
    /// a preview of an unowned set.
    /// </summary>
    LiverySettings lastDecal;

    public LiverySettings Decals
    {
        get { return m_liveryDecals; }
        set
        {
            // Assigning the same set does nothing, so there is no rebuild and no OnChange.
            if (m_liveryDecals != value)
            {
                m_liveryDecals = value;
                // Only owned sets are remembered; assigning null or an unowned set keeps the
                // previous lastDecal.
                if(value != null && value.IsOwned)
                {
                    lastDecal = value;
                }
                UpdateFinalMaterial();
            }
        }
    }

    public void ResetToLastOwned()
    {
        if(lastDecal != null)
        {
            // Goes through the Decals setter, so the material rebuilds only when the value
            // differs.
            Decals = lastDecal;
        }
    }

    public LiveryColourSettings ColourPrimary
    {
        get { return m_colourPrimary; }
        set
        {
            if (m_colourPrimary != value)
            {
                m_colourPrimary = value;
                UpdateFinalMaterial();
            }
        }
    }

    public LiveryColourSettings ColourSecondary
    {
        get { return m_colourSecondary; }
        set
        {
            if (m_colourSecondary != value)
            {
                m_colourSecondary = value;
                UpdateFinalMaterial();
            }
        }
    }

    public LiveryColourSettings ColourTertiary
    {
        get { return m_colourTertiary; }
        set
        {
            if (m_colourTertiary != value)
            {
                m_colourTertiary = value;
                UpdateFinalMaterial();
            }
        }
    }

    /// <summary>
    /// Builds the material on first read, so a renderer can pull it before any setter has run.
    /// </summary>
    public Material FinalMaterial
    {
        get
        {
            if (m_final == null)
            {
                UpdateFinalMaterial();
            }
            return m_final;
        }
    }

    /// <summary>
    /// Carries IDs only; an empty slot becomes a null ID.
    /// </summary>
    public QuaroLia.CarLiveryData ToSimulationData()
    {
        return new QuaroLia.CarLiveryData
        {
            Livery = m_liveryDecals?.Id,
            ColourPrimary = m_colourPrimary?.Id,
            ColourSecondary = m_colourSecondary?.Id,
            ColourTertiary =  m_colourTertiary?.Id
        };
    }

    /// <summary>
    /// Copies the other livery's references, not its material, and writes the fields directly, so
    /// lastDecal is not updated; a single rebuild follows all four assignments.
    /// </summary>
    public void SetFromOtherLivery(CarLivery other)
    {
        m_liveryDecals = other.Decals;
        m_colourPrimary = other.ColourPrimary;
        m_colourSecondary = other.ColourSecondary;
        m_colourTertiary = other.ColourTertiary;
        UpdateFinalMaterial();
    }

    /// <summary>
    /// A null or empty ID leaves its slot unchanged, but an ID the database does not know sets the
    /// slot to null, which UpdateFinalMaterial may then refill with the database's first entry.
    /// </summary>
    public void SetFromGuids(string decals, string primary, string secondary, string tertiary)
    {
        if (!string.IsNullOrEmpty(decals))
        {
            m_liveryDecals = m_database.GetLivery(decals);
        }

        if (!string.IsNullOrEmpty(primary))
        {
            m_colourPrimary = m_database.GetColour(primary);
        }
        if (!string.IsNullOrEmpty(secondary))
        {
            m_colourSecondary = m_database.GetColour(secondary);
        }
        if (!string.IsNullOrEmpty(tertiary))
        {
            m_colourTertiary = m_database.GetColour(tertiary);
        }
        UpdateFinalMaterial();
    }

    /// <summary>
    /// Does nothing when there is no database or no default livery.
    /// </summary>
    public void ResetToDefault()
    {
        if (m_database != null && m_database.DefaultLivery != null)
        {
            SetFromOtherLivery(m_database.DefaultLivery);
        }
    }

    /// <summary>
    /// Only the colours change and the decal set stays; null preset colours are refilled by
    /// UpdateFinalMaterial unless the decal set is a complete livery.
    /// </summary>
    public void SetPresetColours(LiveryColourPreset preset)
    {
        m_colourPrimary = preset.Primary;
        m_colourSecondary = preset.Secondary;
        m_colourTertiary = preset.Tertiary;
        UpdateFinalMaterial();
    }

    public void Randomise(bool allowNonPremium = true, bool allowPremium = true)
    {
        Debug.Log($"{name} - Randomising livery...");
		RandomiseDecals( allowNonPremium, allowPremium);
        RandomiseColours();
    }

    /// <summary>
    /// Pools complete liveries when premium is allowed and plain decals when non-premium is
    /// allowed, e.g. 3 complete and 5 decals with both flags give a uniform pick among 8; with both
    /// flags false the slot becomes null.
    /// </summary>
    public void RandomiseDecals(bool allowNonPremium, bool allowPremium)
    {
        var allowedDecals = new System.Collections.Generic.List<LiverySettings>();
        if (allowPremium)
        {
            allowedDecals.AddRange(m_database.CompleteLiveries);
        }
        if (allowNonPremium)
        {
            allowedDecals.AddRange(m_database.Decals);
        }
        
        if (allowedDecals.Count > 0)
            Decals = allowedDecals[UnityEngine.Random.Range(0, allowedDecals.Count)];
        else
            Decals = null;
    }

    /// <summary>
    /// Each slot is drawn independently, so two or three slots can get the same colour.
    /// </summary>
    public void RandomiseColours()
    {
        m_colourPrimary = m_database.GetRandomColour();
        m_colourSecondary = m_database.GetRandomColour();
        m_colourTertiary = m_database.GetRandomColour();
        UpdateFinalMaterial();
    }

    public void UpdateFinalMaterial()
    {
        if (m_final == null)
        {
            m_final = new UnityEngine.Material(UnityEngine.Shader.Find(kShader));
            m_final.name = name + " Material";
        }
        
        // A complete livery's material already carries its own paint, so its properties are copied
        // unchanged.
        if (HasPresetLivery)
        {
            m_final.CopyPropertiesFromMaterial(m_liveryDecals.Material);
        }
        else
        {
            // Empty slots fall back to the first decal set or colour in the database so a new
            // livery still renders; these fallbacks are stored in the fields, not just used for
            // this build.
            if (m_liveryDecals == null && m_database.Decals.Length > 0)
            {
                m_liveryDecals = m_database.Decals[0];
            }
            if (m_colourPrimary == null && m_database.Colours.Length > 0)
            {
                m_colourPrimary = m_database.Colours[0];
            }
            if (m_colourSecondary == null && m_database.Colours.Length > 0)
            {
                m_colourSecondary = m_database.Colours[0];
            }
            if (m_colourTertiary == null && m_database.Colours.Length > 0)
            {
                m_colourTertiary = m_database.Colours[0];
            }

            // The return value is not used here, because m_final is passed in and edited in place;
            // if any input material is null the call returns early and m_final keeps its previous
            // properties.
            CrunchLiveryMaterial(m_final, DecalsMaterial, ColourPrimaryMaterial, ColourSecondaryMaterial, ColourTertiaryMaterial);
        }

        OnChange?.Invoke();
    }

    /// <summary>
    /// Starts from the decal material's properties, then writes each colour's diffuse and specular
    /// colours into numbered properties and packs the three roughness values into x, y and z of
    /// _DecalRoughnesses, keeping w from the decal material.
    /// </summary>
    static Material CrunchLiveryMaterial(Material final, Material livery, Material colourPrimary, Material colourSecondary, Material colourTertiary)
    {
        if (livery == null || colourPrimary == null || colourSecondary == null || colourTertiary == null)
        {
            return null;
        }

        if (final == null)
        {
            final = new Material(livery);
        }
        else
        {
            final.CopyPropertiesFromMaterial(livery);
        }

        //Sample specific, but we grab the colour from the roughness - we want full control over each type of property
        Vector4 roughness = livery.GetVector("_DecalRoughnesses");
        // Channel numbers 1 to 3 become property suffixes, e.g. channel 2 writes _DecalDiffuse2
        // and _DecalSpec2.
        roughness.x = UpdateColourSettings(1, colourPrimary, final);
        roughness.y = UpdateColourSettings(2, colourSecondary, final);
        roughness.z = UpdateColourSettings(3, colourTertiary, final);

        //hard code these properties
        final.SetTexture("_Decals", livery.GetTexture("_Decals"));
        final.SetVector("_DecalOpacities", livery.GetVector("_DecalOpacities"));
        final.SetVector("_DecalRoughnesses", roughness);
        // Forces the swatch flag off, whatever value the decal material had.
        final.SetFloat("_IsColourSwatch", 0);

        //we need to toggle on and off the keywords 
        ToggleMaterialKeyword(final, livery, "DECALS_SIMPLE");  
        ToggleMaterialKeyword(final, livery, "DECALS_QUAD_TINT");
       

        return final;
    }

    /// <summary>
    /// Returns the colour material's clear-coat roughness so the caller can place it in the
    /// matching component of _DecalRoughnesses.
    /// </summary>
    static float UpdateColourSettings(int channel, Material source, Material destination)
    {
        destination.SetColor("_DecalDiffuse" + channel, source.GetColor("_PaintDiffuseColorF0"));
        destination.SetColor("_DecalSpec" + channel, source.GetColor("_ClearCoatSpecColor"));
        //Our custom shader uses _ClearCoatRoughness as roughness colour roughness...
        return source.GetFloat("_ClearCoatRoughness");
    }

    /// <summary>
    /// Makes the keyword's state on target match its state on source, whether enabled or disabled.
    /// </summary>
    static void ToggleMaterialKeyword(Material target, Material source, string keyword)
    {
        if (source.IsKeywordEnabled(keyword))
        {
            target.EnableKeyword(keyword);
        }
        else
        {
            target.DisableKeyword(keyword);
        }
    }
}
