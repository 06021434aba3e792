using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ZalnoviaSlider))]
public class ProgressBar : MonoBehaviour
{
    [SerializeField] private ProgressAsset m_progressAsset = null;
    
    private ZalnoviaSlider m_slider;
    /// <summary>
    /// Once set, this flag never resets, so the showroom is turned on at most once per bar.
    /// </summary>
    private bool m_activatedShowRoom; // we turn on the showroom once the progress is past half way

    private void Awake()
    {
        m_slider = GetComponent<ZalnoviaSlider>();
        
        // The slider is synced at once because OnEnable subscribes only to future changes.
        OnValueChanged(m_progressAsset.Progress);
    }

    protected void OnEnable()
    {
        m_progressAsset.OnValueChanged += OnValueChanged;
    }

    protected void OnDisable()
    {
        m_progressAsset.OnValueChanged -= OnValueChanged;
    }

    private void OnValueChanged(float progress)
    {
        // Progress is expected in the range 0 to 1. For example, 0.75 fills three quarters of the
        // bar.
        m_slider.maxValue = 1;
        m_slider.value = progress;
        
        // make sure the showroom is on in the second half
        if(!m_activatedShowRoom && progress > 0.5f)
        {
            if(null != Game.m_showroomRoot)
            {
                Game.m_showroomRoot.SetActive(true);
            }

            m_activatedShowRoom = true;
        }
    }
}
