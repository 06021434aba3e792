using System;
using UnityEngine;

/// <summary>
/// An enum field stored by the name of its value, so a serialized value survives enum members
/// being added or renumbered.
/// </summary>
[Serializable]
public class SerializableEnum<T> where T : struct, Enum
{
    [SerializeField]
    private string m_value;

    public T Value
    {
        get { return Enum.TryParse(m_value, out T value) ? value : default(T); }
        set { m_value = value.ToString(); }
    }
}
