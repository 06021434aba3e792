using UnityEngine;

/// <summary>
/// A data asset that can write itself out as the JSON the server reads; each subclass builds and
/// writes its own JSON in Export.
/// </summary>
public class ExportableScriptableObject : ScriptableObject
{
    public virtual void Export()
    {
    }
}

/// <summary>
/// An exportable asset made of rows of T (a sheet).
/// </summary>
public class ExportableScriptableObject<T> : ExportableScriptableObject
{
}
