using System;
using UnityEngine;

/// <summary>
/// Shows a flags enum field in the inspector as a mask of the given enum type.
/// </summary>
public class MaskEnumAttribute : PropertyAttribute
{
    public enum DisplayFormat
    {
        ShowAsMask,
        ShowAsBoolList
    }

    public Type EnumType { get; }
    public DisplayFormat Format { get; }

    public MaskEnumAttribute(Type enumType, DisplayFormat format)
    {
        EnumType = enumType;
        Format = format;
    }
}
