/*
 * Lets animation events on this object call two methods on a referenced level-up popup.
 */
using UnityEngine;

public class LevelUpPopupAnimatorEventsProxy : MonoBehaviour 
{
    [SerializeField] private UILevelUpPopup m_levelupPopup;

    public void AnimateStatBars()
    {
        m_levelupPopup.AnimateStatBars();
    }

    public void AnimationFinish()
    {
        m_levelupPopup.AnimationFinish();
    }
}
