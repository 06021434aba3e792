/*
 * Each time it is enabled, copies the player's name, flag count and profile picture from the
 * assigned profile. With no profile assigned it does nothing, and values are not refreshed while
 * it stays enabled.
 */
using UnityEngine;

public class UIPlayerInfo : MonoBehaviour
{
    [SerializeField] private ZalnoviaImage m_profileImage;
    [SerializeField] private ZalnoviaText m_playerName;
    [SerializeField] private ZalnoviaText m_flagCount;
    
    [SerializeField] private PlayerProfile m_playerProfile;
    
    private void OnEnable()
    {
        if (m_playerProfile == null)
        {
            return;
        }

        m_playerName.text = m_playerProfile.Current.UserName;
        m_flagCount.text = m_playerProfile.Current.FlagCount.ToString();
        m_profileImage.sprite = m_playerProfile.ProfilePic;
    }
}
