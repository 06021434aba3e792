/*
 * One row of a scrolling leaderboard, used for league, global and league-ended views. SetIndex
 * maps the scroll-list position to an entry index by skipping divider rows (promotion and
 * relegation dividers in a league, a rank-gap divider in the global list). It then fetches the
 * entry and sets one animator flag for the row's role, and DisplayLeaderboardRow fills in the
 * name, rank, score, picture and reward crate. The stored crate id lets CrateClicked open an info
 * popup for league rows on the live screen. Rows with no entry hide themselves.
 */
using UnityEngine;
using Facebook.Unity;

public class LeagueScrollerItem : F1ScrollRectItem
{
    [SerializeField] private ZalnoviaText m_rank;
    [SerializeField] private ZalnoviaText m_playerName;
    [SerializeField] private ZalnoviaTextPro  m_playerNamePro;
    [SerializeField] private ZalnoviaText m_reward;
    [SerializeField] private ZalnoviaText m_dividerText;
    [SerializeField] private UICrateIcon m_crateIcon;
    [SerializeField] private ZalnoviaImage m_coinIcon;
    [SerializeField] private ZalnoviaImage m_flagIcon;
    [SerializeField] private ZalnoviaImage m_playerPic;
    [SerializeField] private ZalnoviaAnimatedUI m_zalnoviaAnimator;
    /// <summary>
    /// When true, entries come from the claimed-prize details, division readiness is not awaited,
    /// league divider placement is skipped and crate clicks do nothing.
    /// </summary>
    [SerializeField] private bool m_isLeagueEndedScreen;
    [SerializeField] public ELeaderboardType LeaderboardType;

    private LeaderboardEntry m_leaderboardEntry;
    /// <summary>
    /// Role flags set by SetIndex that choose the row's animator state.
    /// </summary>
    private bool m_isPromotionItem;
    private bool m_isRelegationItem;
    private bool m_isRankDividerItem;
    private string m_crateId;

    /// <summary>
    /// Returns false when the row should not be drawn yet or has no entry, and true once the row is
    /// drawn.
    /// </summary>
    public override bool SetIndex(int index)
    {
        int newIndex = index;
        if (LeaderboardType == ELeaderboardType.League)
        {
            if (m_flagIcon)
                m_flagIcon.gameObject.SetActive(false);
            if (m_coinIcon)
                m_coinIcon.gameObject.SetActive(true);

            // On the live screen, before the division data is ready, the call returns false and
            // nothing else is changed.
            if(!m_isLeagueEndedScreen && !Game.LeaderboardManager.IsDivisonDataReady())
            {
                //ignore early setting
                return false;
            }


            if (!m_isLeagueEndedScreen && Game.LeaderboardManager.WeeklyEvent != null)
            {
                DivisionData currentDivisionData = Game.LeaderboardManager.GetCurrentDivisionData();
                int relegationSlots = currentDivisionData.RelegationSlots;
                if (relegationSlots > 0)
                {
                    // The relegation divider sits at list position BucketSize - RelegationSlots, one
                    // later when a promotion divider precedes it; every row after it moves back one entry.
                    int index2 = (Game.LeaderboardManager.WeeklyEvent.BucketSize - currentDivisionData.RelegationSlots) + (currentDivisionData.PromotionSlots > 0 ? 1 : 0);
                    // Example: bucket size 30, 5 relegation slots and any promotion slots give a
                    // divider at 26; list position 27 first maps to entry 26, and the promotion
                    // step below lowers it again to 25.
                    if (index > index2)
                    {
                        --newIndex;
                    }
                    m_isRelegationItem = (index == index2);
                }

                int promotionSlots = currentDivisionData.PromotionSlots;
                if (promotionSlots > 0)
                {
                    // The promotion divider sits at list position PromotionSlots: with 3 slots,
                    // entries 0 to 2 stay at positions 0 to 2, and entry 3 moves to position 4.
                    if (index > promotionSlots)
                    {
                        --newIndex;
                    }
                    m_isPromotionItem = (index == promotionSlots);
                }
            }
        }
        else
        {
            if (m_flagIcon)
                m_flagIcon.gameObject.SetActive(true);
            if (m_coinIcon)
                m_coinIcon.gameObject.SetActive(false);
        }

        if(LeaderboardType == ELeaderboardType.Global)
        {
            // The global list gets a single divider at list position 25, after the first 25
            // entries.
            const int rankDividerIndex = 25;
            if (index > rankDividerIndex)
            {
                --newIndex;
            }

            m_isRankDividerItem = index == rankDividerIndex;
        
            if(m_isRankDividerItem)
            {
                LeaderboardEntry prevEntry = Game.LeaderboardManager.GetLeaderboardEntry(LeaderboardType, index - 1);
                LeaderboardEntry nextEntry = Game.LeaderboardManager.GetLeaderboardEntry(LeaderboardType, index);
                // The divider shows the gap in leaderboard positions between entries 24 and 25, so
                // positions 25 and 140 read "115 Ranks".
                int jump = nextEntry.LeaderboardPosition - prevEntry.LeaderboardPosition;
                m_dividerText.text = jump.ToString() + " Ranks";
            }
        }

        if (m_isLeagueEndedScreen)
        {
            // On the league-ended screen, entries come from the claimed-prize details at the
            // adjusted index.
            m_leaderboardEntry = Game.LeaderboardManager.GetClaimedPrizeDetails().GetPlayerAtLeaderboardPos(newIndex);
        }
        else
        {
            m_leaderboardEntry = Game.LeaderboardManager.GetLeaderboardEntry(LeaderboardType, newIndex);
        }

        // This also applies to divider rows, which fetch the entry at their own adjusted index and
        // hide when there is none.
        if (m_leaderboardEntry == null)
        {
            gameObject.SetActive(false);
            return false;
        }

        // Roles are checked in this order: relegation, promotion, rank divider, then the player's
        // own row; only the first match is shown.
        if (m_isRelegationItem)
        {
            m_zalnoviaAnimator.SetBool("Demotion", true);
            m_zalnoviaAnimator.SetBool("Promotion", false);
            m_zalnoviaAnimator.SetBool("Divider", false);
            m_zalnoviaAnimator.SetBool("Highlight", false);
        }
        else if (m_isPromotionItem)
        {
            m_zalnoviaAnimator.SetBool("Promotion", true);
            m_zalnoviaAnimator.SetBool("Demotion", false);
            m_zalnoviaAnimator.SetBool("Divider", false);
            m_zalnoviaAnimator.SetBool("Highlight", false);
        }
        else if (m_isRankDividerItem)
        {
            m_zalnoviaAnimator.SetBool("Demotion", false);
            m_zalnoviaAnimator.SetBool("Promotion", false);
            m_zalnoviaAnimator.SetBool("Highlight", false);
            m_zalnoviaAnimator.SetBool("Divider", true);
        }
        else if (m_leaderboardEntry.IsPlayer)
        {
            m_zalnoviaAnimator.SetBool("Highlight", true);
            m_zalnoviaAnimator.SetBool("Demotion", false);
            m_zalnoviaAnimator.SetBool("Promotion", false);
            m_zalnoviaAnimator.SetBool("Divider", false);
        }
        else
        {
            m_zalnoviaAnimator.SetBool("Highlight", false);
            m_zalnoviaAnimator.SetBool("Demotion", false);
            m_zalnoviaAnimator.SetBool("Promotion", false);
            m_zalnoviaAnimator.SetBool("Divider", false);
        }

        // The adjusted entry index, not the list position, drives the rank fallback and the crate
        // choice.
        DisplayLeaderboardRow(newIndex);

        return true;
    }

    /// <summary>
    /// Skips divider mapping: the given index is used directly as the entry index.
    /// </summary>
    public void SetLeaderBoardEntry(int leaderboardIndex)
    {
        m_leaderboardEntry = Game.LeaderboardManager.GetLeaderboardEntry(LeaderboardType, leaderboardIndex);
        DisplayLeaderboardRow(leaderboardIndex);
    }

    public void DisplayLeaderboardRow(int leaderboardIndex)
    {
        if (m_leaderboardEntry == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        if (m_playerPic && !string.IsNullOrEmpty(m_leaderboardEntry.SocialID))
        {              
            // The profile picture is loaded through a callback; a null texture keeps the current
            // sprite, and so does a row reused for another player meanwhile.
            string socialId = m_leaderboardEntry.SocialID;
            ZalnoviaSingleton<Game>.Get.GetFacebookProfilePic(socialId, delegate(Texture2D texture)
            {
                if (texture == null)
                {
                    Debug.LogWarning("No Facebook profile picture found...");
                    return;
                }

                if (m_leaderboardEntry == null || m_leaderboardEntry.SocialID != socialId)
                {
                    return;
                }

                m_playerPic.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            });
        }

        // The local player's row shows the session's player name instead of the leaderboard's
        // social name.
        if(m_leaderboardEntry.IsPlayer)
        {
            if (m_playerName)
            {
                m_playerName.text = Game.SessionState.PlayerName;
            }

            if(m_playerNamePro)
            {
                m_playerNamePro.text = Game.SessionState.PlayerName;
            }
        }
        else
        {
            if (m_playerName)
            {
                m_playerName.text = m_leaderboardEntry.SocialName;
            }

            if(m_playerNamePro)
            {
                m_playerNamePro.text = m_leaderboardEntry.SocialName;
            }
        }

        if (m_rank != null)
        {
            int rank = m_leaderboardEntry.LeaderboardPosition;
            // A position of zero or less falls back to the one-based index, so index 4 shows rank
            // 5.
            if (rank <= 0) rank = (leaderboardIndex + 1);
            m_rank.text = rank.ToString();
        }

        if (LeaderboardType == ELeaderboardType.League)
        {
            DivisionData divisonData = Game.LeaderboardManager.GetCurrentDivisionData();
            int rewardSlots = divisonData.RewardSlots;

            // Indices 0, 1 and 2 get the first-, second- and third-place crates, and other indices
            // below RewardSlots get the default crate; with 5 reward slots, indices 3 and 4 get
            // the default crate.
            if (leaderboardIndex < rewardSlots)
            {
                m_crateIcon.gameObject.SetActive(true);

                if (leaderboardIndex == 0)
                {
                    m_crateId = divisonData.FirstPlaceCrate;
                }
                else if (leaderboardIndex == 1)
                {
                    m_crateId = divisonData.SecondPlaceCrate;
                }
                else if (leaderboardIndex == 2)
                {
                    m_crateId = divisonData.ThirdPlaceCrate;
                }
                else
                {
                    m_crateId = divisonData.DefaultRewardCrate;
                }
            }
            else
            {
                m_crateId = null;
            }
        }
        else
        {
            m_crateId = null;
        }

        if (m_crateId == null)
        {
            m_crateIcon.CrateType = Crate.Type.None;
            m_crateIcon.gameObject.SetActive(false);
        }
        else
        {
            Crate crate = ZalnoviaSingleton<CrateManager>.Get.GetCrate(m_crateId);
            m_crateIcon.CrateType = crate.CrateType;
            m_crateIcon.gameObject.SetActive(true);
        }

        m_playerPic.gameObject.SetActive(true);

        // The score is formatted with digit grouping for the current culture, for example 12345 as
        // "12,345" in English cultures.
        m_reward.text = m_leaderboardEntry.Score.ToString("N0");
    }

    public void CrateClicked()
    {
        // The popup opens only for live league rows that have a reward crate.
        if (LeaderboardType == ELeaderboardType.League && !m_isLeagueEndedScreen && null != m_crateId)
        {
           ZalnoviaScreenManager.OpenPopup(PopupNames.CrateInfoPopup, new UICrateInfoPopup.Data(m_crateId));
        }
    }
}
