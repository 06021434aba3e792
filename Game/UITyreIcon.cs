using QuaroLia;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tyre compound's icon, with a bar for how much of the tyre is left.
/// </summary>
public class UITyreIcon : MonoBehaviour
{
    [SerializeField] private Image m_icon = null;
    [SerializeField] private Image m_wear = null;
    [SerializeField] private Sprite m_softSprite = null;
    [SerializeField] private Sprite m_hardSprite = null;
    [SerializeField] private Sprite m_wetSprite = null;

    private ETyreType m_tyreType;

    /// <summary>
    /// None hides the icon.
    /// </summary>
    public ETyreType TyreType
    {
        get { return m_tyreType; }
        set
        {
            m_tyreType = value;
            if (m_icon == null)
            {
                return;
            }

            switch (value)
            {
                case ETyreType.Soft:
                    m_icon.sprite = m_softSprite;
                    break;
                case ETyreType.Hard:
                    m_icon.sprite = m_hardSprite;
                    break;
                case ETyreType.Inter:
                    m_icon.sprite = m_wetSprite;
                    break;
            }
            m_icon.enabled = value != ETyreType.None;
        }
    }

    /// <summary>
    /// What is left of the tyre, 0 to 1.
    /// </summary>
    public float TyreWear
    {
        set
        {
            if (m_wear != null)
            {
                m_wear.fillAmount = Mathf.Clamp01(value);
            }
        }
    }
}
