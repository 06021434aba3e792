using System;
using UnityEngine;

/// <summary>
/// The picture of a crate of one type. A type with no picture (an empty slot sets -1) hides it.
/// </summary>
public class UICrateIcon : MonoBehaviour
{
    [Serializable]
    public class CrateSprite
    {
        public Crate.Type Type;
        public Sprite Sprite;
    }

    [SerializeField] private ZalnoviaImage m_image = null;
    [SerializeField] private CrateSprite[] m_sprites = null;

    private Crate.Type m_crateType = Crate.Type.None;

    public Crate.Type CrateType
    {
        get { return m_crateType; }
        set
        {
            m_crateType = value;

            var entry = Array.Find(m_sprites, s => s.Type == value);
            m_image.enabled = entry != null;
            if (entry != null)
            {
                m_image.sprite = entry.Sprite;
            }
        }
    }
}
