using System;
using System.Collections.Generic;

/// <summary>
/// The watch-to-earn promotion: the rewarded adverts of the current period (adRewardConfig: ads,
/// endTime). A new promotion is fetched once the period is over.
/// </summary>
public class WTEPromotion
{
    private List<WTEPromotionAd> m_ads = new List<WTEPromotionAd>();
    private DateTime m_endTime = DateTime.MinValue;

    /// <summary>
    /// No ads, and already over, so it is fetched again.
    /// </summary>
    public WTEPromotion()
    {
    }

    public WTEPromotion(ResponseHelper adRewardConfig)
    {
        foreach (var ad in adRewardConfig.GetList<IDictionary<string, object>>("ads"))
        {
            m_ads.Add(new WTEPromotionAd(new ResponseHelper(ad)));
        }

        var endTime = adRewardConfig.GetString("endTime", null);
        if (!string.IsNullOrEmpty(endTime))
        {
            m_endTime = TimeUtils.ParseJavaScriptISODateTimeString(endTime);
        }
    }

    public List<WTEPromotionAd> Ads => m_ads;

    /// <summary>
    /// Seconds left in the period by server time; 0 once it is over.
    /// </summary>
    public double TimeRemaining => Math.Max((m_endTime - Game.ServerTime).TotalSeconds, 0.0);

    public bool ShouldRefresh => Game.ServerTime >= m_endTime;
}
