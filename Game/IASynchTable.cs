/*
 * Declares three attributes that mark fields and properties with metadata for code that reads them
 * through reflection, plus two extension helpers. DeletedAttribute keeps a field name and
 * RenamedAttribute an old name, each set once in its constructor and only read afterwards.
 * ConflictDataAttribute carries no data and works as a bare marker. SaveExtensions copies
 * dictionaries value by value and reports the data type of any reflected member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Reflection;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DeletedAttribute : Attribute
{
    /* -------------------------- Private Attributes -------------------------- */

    private string m_fieldName;

    /* ------------------------ Constructors / Destructor --------------------- */

    public DeletedAttribute(string fieldName)
    {
        m_fieldName = fieldName;
    }

    /* --------------------------- Public Accessors --------------------------- */

    public string FieldName {  get { return m_fieldName; } }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ConflictDataAttribute : Attribute
{ }

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class RenamedAttribute : Attribute
{
    /* ------------------------- Private Attributes -------------------------- */

    private string m_oldName;

    /* ------------------------ Constructors / Destructor --------------------- */

    public RenamedAttribute(string oldName)
    {
        m_oldName = oldName;
    }

    /* --------------------------- Public Accessors --------------------------- */

    public string OldName { get { return m_oldName; } }
}

public static class SaveExtensions
{
    public static Dictionary<K, V> DeepClone<K, V>(this Dictionary<K, V> dict) where V : ICloneable
    {
        // The copy keeps the source comparer, so a dictionary built with a case-insensitive
        // comparer stays case-insensitive. Keys are reused as they are, and each value is replaced
        // by its own Clone result.
        var res = new Dictionary<K, V>(dict.Count, dict.Comparer);
        foreach (KeyValuePair<K, V> entry in dict)
            res.Add(entry.Key, (V)entry.Value.Clone());
        return res;
    }
    public static Type GetMemberType(this MemberInfo member)
    {
        switch (member.MemberType)
        {
            case MemberTypes.Event:
                return ((EventInfo)member).EventHandlerType;
            case MemberTypes.Field:
                return ((FieldInfo)member).FieldType;
            case MemberTypes.Method:
                return ((MethodInfo)member).ReturnType;
            case MemberTypes.Property:
                return ((PropertyInfo)member).PropertyType;
            // Constructors, nested types and other member kinds fall back to typeof(object).
            default:
                return typeof(object);
        }
    }
}
