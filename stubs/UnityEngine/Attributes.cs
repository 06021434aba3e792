// Stand-in for Unity's engine: the attributes that steer serialization.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A private field with this attribute is serialized, and so copied by Instantiate.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SerializeField : Attribute
    {
    }
}
