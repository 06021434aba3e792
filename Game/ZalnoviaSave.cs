/*
 * Base save object carrying an extras dictionary, a hash byte array and PreSave/PostLoad hooks
 * that subclasses may override. ZalnoviaSaveRoot adds a version number, two flags and a device id.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

[Serializable]
public class ZalnoviaSave
{
    /* -------------------------- Public Attributes -------------------------- */

    internal Dictionary<string, object> m_extras;
    internal byte[] m_hash;

    /* ---------------------------- Public Methods --------------------------- */

    internal virtual void PreSave() { }
    internal virtual void PostLoad() { }
}

[Serializable]
public class ZalnoviaSaveRoot : ZalnoviaSave
{
    public uint _version;
    public bool _force;
    public bool _resolved;
    public string _deviceId;
}
