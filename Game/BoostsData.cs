/*
 * Holds one boost definition as plain serializable data: text identity fields (internal name, id,
 * localisation key, description, icon) and eight integer tiers, one per affected stat. No method
 * reads or combines the values, and each public property simply reads or writes its private field,
 * so whatever a caller or Unity's serializer stores is kept as is.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Assertions;

[System.Serializable]
public class BoostsData
{
    /// <summary>
    /// Fields stay private but carry SerializeField so Unity still stores them on the asset, and
    /// the matching properties below are the only way other code reaches them.
    /// </summary>
    [SerializeField]
    private string internalname;
    [SerializeField]
    private string guid;
    [SerializeField]
    private string namelocalisationkey;
    [SerializeField]
    private string description;
    [SerializeField]
    private string icon;
    /// <summary>
    /// Tier setters do no range check, so zero or negative tiers pass through unchanged.
    /// </summary>
    [SerializeField]
    private int overtaketier;
    [SerializeField]
    private int blocktier;
    [SerializeField]
    private int griptier;
    [SerializeField]
    private int speedtier;
    [SerializeField]
    private int cornerstier;
    [SerializeField]
    private int wetnesstier;
    [SerializeField]
    private int tyreusetier;
    [SerializeField]
    private int fuelusetier;

    public string Internalname { get { return internalname; } set { this.internalname = value; } }
    public string Guid { get { return guid; } set { this.guid = value; } }
    public string Namelocalisationkey { get { return namelocalisationkey; } set { this.namelocalisationkey = value; } }
    public string Description { get { return description; } set { this.description = value; } }
    public string Icon { get { return icon; } set { this.icon = value; } }
    public int Overtaketier { get { return overtaketier; } set { this.overtaketier = value; } }
    public int Blocktier { get { return blocktier; } set { this.blocktier = value; } }
    public int Griptier { get { return griptier; } set { this.griptier = value; } }
    public int Speedtier { get { return speedtier; } set { this.speedtier = value; } }
    public int Cornerstier { get { return cornerstier; } set { this.cornerstier = value; } }
    public int Wetnesstier { get { return wetnesstier; } set { this.wetnesstier = value; } }
    public int Tyreusetier { get { return tyreusetier; } set { this.tyreusetier = value; } }
    public int Fuelusetier { get { return fuelusetier; } set { this.fuelusetier = value; } }
}
