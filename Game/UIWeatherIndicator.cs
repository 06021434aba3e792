using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A weather condition's icon.
/// </summary>
public class UIWeatherIndicator : MonoBehaviour
{
    [SerializeField] private Image m_icon = null;

    /// <summary>
    /// One sprite per condition, in WeatherType's order (dry to heavy rain).
    /// </summary>
    [SerializeField] private Sprite[] m_sprites = new Sprite[0];

    private WeatherType m_weather;

    public WeatherType Weather
    {
        get { return m_weather; }
        set
        {
            m_weather = value;
            int index = (int)value;
            if (m_icon != null && index < m_sprites.Length)
            {
                m_icon.sprite = m_sprites[index];
            }
        }
    }
}
