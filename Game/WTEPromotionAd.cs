/// <summary>
/// One rewarded advert of the watch-to-earn promotion and the reward it gives (the server sends a
/// RewardData for each ad).
/// </summary>
public class WTEPromotionAd
{
    private RewardData m_reward;

    public WTEPromotionAd(ResponseHelper helper)
    {
        m_reward = new RewardData(helper);
    }

    /// <summary>
    /// The crate given, for a crate reward.
    /// </summary>
    public string ItemGUID => m_reward.ItemGuid;

    public int Amount => m_reward.Amount;

    public bool IsSoftCurrency => m_reward.RewardType == RewardData.Type.SoftCurrency;

    public bool IsPremiumCurrency => m_reward.RewardType == RewardData.Type.HardCurrency;

    public bool IsCrate => m_reward.RewardType == RewardData.Type.Crate;
}
