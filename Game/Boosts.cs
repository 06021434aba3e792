using System;

/// <summary>
/// The boosts sheet: one row per boost.
/// </summary>
[Serializable]
public class Boosts : ExportableScriptableObject<BoostsData[]>
{
    public BoostsData[] dataArray;

    void OnEnable()
    {
        if (dataArray == null)
        {
            dataArray = new BoostsData[0];
        }
    }
}
