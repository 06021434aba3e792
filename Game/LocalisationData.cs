/*
 * Stores one row of localisation text: a lookup key, the wlimit, wlimitexample and notes columns,
 * and then one translated string per language column from en through hu. Each column is a private
 * Unity-serialized field exposed by a property of the same name in upper or title case. Every
 * getter and setter passes the value straight through with no checks, so null or empty strings are
 * kept exactly as given.
 */
using System;
using UnityEngine;

[Serializable]
public class LocalisationData
{
    /// <summary>
    /// Fields are private with SerializeField so Unity saves them in the asset while other code
    /// goes through the properties; renaming a field stops Unity from matching data already saved
    /// under the old name.
    /// </summary>
    [SerializeField]
    private string key;

    [SerializeField]
    private string wlimit;

    [SerializeField]
    private string wlimitexample;

    [SerializeField]
    private string notes;

    /// <summary>
    /// The language columns start here; each has a field and a property, so adding a language means
    /// adding both.
    /// </summary>
    [SerializeField]
    private string en;

    [SerializeField]
    private string fr;

    [SerializeField]
    private string de;

    [SerializeField]
    private string it;

    [SerializeField]
    private string es;

    [SerializeField]
    private string esmx;

    [SerializeField]
    private string ptbr;

    [SerializeField]
    private string ja;

    [SerializeField]
    private string ko;

    [SerializeField]
    private string ru;

    [SerializeField]
    private string zhcn;

    [SerializeField]
    private string zhtw;

    [SerializeField]
    private string fi;

    [SerializeField]
    private string nl;

    [SerializeField]
    private string hu;

    /// <summary>
    /// Key identifies the row, but nothing here enforces that keys are unique or non-empty across
    /// the rows of a Localisation asset.
    /// </summary>
    public string Key
    {
        get
        {
            return key;
        }
        set
        {
            key = value;
        }
    }

    public string Wlimit
    {
        get
        {
            return wlimit;
        }
        set
        {
            wlimit = value;
        }
    }

    public string Wlimitexample
    {
        get
        {
            return wlimitexample;
        }
        set
        {
            wlimitexample = value;
        }
    }

    public string Notes
    {
        get
        {
            return notes;
        }
        set
        {
            notes = value;
        }
    }

    /// <summary>
    /// Each language getter returns the stored string as is, with no fallback to EN when a
    /// translation is empty or null.
    /// </summary>
    public string EN
    {
        get
        {
            return en;
        }
        set
        {
            en = value;
        }
    }

    public string FR
    {
        get
        {
            return fr;
        }
        set
        {
            fr = value;
        }
    }

    public string DE
    {
        get
        {
            return de;
        }
        set
        {
            de = value;
        }
    }

    public string IT
    {
        get
        {
            return it;
        }
        set
        {
            it = value;
        }
    }

    public string ES
    {
        get
        {
            return es;
        }
        set
        {
            es = value;
        }
    }

    public string ESMX
    {
        get
        {
            return esmx;
        }
        set
        {
            esmx = value;
        }
    }

    public string PTBR
    {
        get
        {
            return ptbr;
        }
        set
        {
            ptbr = value;
        }
    }

    public string JA
    {
        get
        {
            return ja;
        }
        set
        {
            ja = value;
        }
    }

    public string KO
    {
        get
        {
            return ko;
        }
        set
        {
            ko = value;
        }
    }

    public string RU
    {
        get
        {
            return ru;
        }
        set
        {
            ru = value;
        }
    }

    public string ZHCN
    {
        get
        {
            return zhcn;
        }
        set
        {
            zhcn = value;
        }
    }

    public string ZHTW
    {
        get
        {
            return zhtw;
        }
        set
        {
            zhtw = value;
        }
    }

    public string FI
    {
        get
        {
            return fi;
        }
        set
        {
            fi = value;
        }
    }

    public string NL
    {
        get
        {
            return nl;
        }
        set
        {
            nl = value;
        }
    }

    public string HU
    {
        get
        {
            return hu;
        }
        set
        {
            hu = value;
        }
    }
}
