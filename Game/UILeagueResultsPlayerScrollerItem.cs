/*
 * Fills one leaderboard row from the claimed prize details: rank, name, score and a local-player
 * flag through bound fields, a highlight on the animator, and a profile picture fetched
 * asynchronously. m_currentUserId records which entry the row shows now. Both the coroutine and
 * the picture callback compare against it, so a late result for an earlier entry is discarded.
 */
using System.Collections;
using UnityEngine;

public class UILeagueResultsPlayerScrollerItem : F1ScrollRectItem
{
    [SerializeField] private UIGenericItem m_boundFields = null;    
    [SerializeField] private ZalnoviaAnimatedUI m_animatedUI = null;

    string m_currentUserId;

    LeaderboardEntry m_playerData;

    public override bool SetIndex(int index)
    {
        m_playerData = Game.LeaderboardManager.GetClaimedPrizeDetails().GetPlayerAtLeaderboardPos(index);

        if (m_playerData == null)
        {
            gameObject.SetActive(false);
            return false;
        }

        m_currentUserId = m_playerData.SocialID;
        bool isPlayer = m_playerData.IsPlayer;

        // Rank is one-based, so index 0 shows 1.
        m_boundFields.Set("Rank", index + 1);
        m_boundFields.Set("PlayerName", m_playerData.SocialName);
        m_boundFields.Set("Score", m_playerData.Score);
        m_boundFields.Set("IsLocalPlayer", isPlayer);

        // Coroutines cannot start on an inactive object. StopAllCoroutines cancels a fetch that is
        // still waiting for the previous entry.
        if (gameObject.activeInHierarchy)
        {
            StopAllCoroutines();
            StartCoroutine(FetchProfilePicture(m_currentUserId));
        }

        m_animatedUI.SetBool("Highlight", m_playerData.IsPlayer);

        return true;
    }

    IEnumerator FetchProfilePicture(string userId)
    {
        // If SetIndex runs again within this delay, the fetch is cancelled before any picture
        // request is made.
        yield return new WaitForSeconds(0.1f);
        ZalnoviaSocial.User zalnoviaUser = ZalnoviaSingleton<ZalnoviaSocial>.Get.GetUser(userId);

        // Skips the request when the user is unknown or the row now shows someone else.
        if (zalnoviaUser != null && userId == m_currentUserId)
        {            
            Game.Get.GetFacebookProfilePic(zalnoviaUser.FacebookID, (texture)=>
            {
                GotPlayerPicture(userId, texture);
            });
        }
    }

    private void GotPlayerPicture(string userId, Texture2D profilePicture)
    {
        // Check to make sure the picture is still the same output as the one displayed in the frame
        // And also that we have found a picture
        if (userId == m_currentUserId && profilePicture != null)
        {             
             m_boundFields.Set("PlayerPicture", profilePicture);
        }
    }
}
