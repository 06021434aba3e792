/*
 * Sets one list row from its index and ad. The animator flags come from comparing the index with
 * RewardedAdsManager's current ad index, and exactly one of the two icons is shown.
 */
using UnityEngine;

/// <summary>
/// One advert of the watch-to-earn list: its reward, and whether it is watched, the next one or
/// still to come.
/// </summary>
public class UIWTEAdListItem : MonoBehaviour
{
    [SerializeField] private Animator m_animator = null;
    [SerializeField] private ZalnoviaImage m_currencyIcon = null;
    [SerializeField] private UICrateIcon m_crateIcon = null;
    [SerializeField] private ZalnoviaText m_reward = null;

    public void Show(int index, WTEPromotionAd ad)
    {
        int nextAd = ZalnoviaSingleton<RewardedAdsManager>.Get.CurrentAdIndex;
        // Example with CurrentAdIndex 2: rows 0 and 1 are watched, row 2 is next, and row 3 onward
        // has both flags false.
        m_animator.SetBool("IsWatched", index < nextAd);
        m_animator.SetBool("IsNext", index == nextAd);

        m_currencyIcon.gameObject.SetActive(!ad.IsCrate);
        m_crateIcon.gameObject.SetActive(ad.IsCrate);

        if (ad.IsCrate)
        {
            Crate crate = ZalnoviaSingleton<CrateManager>.Get.GetCrate(ad.ItemGUID);
            // A GUID with no matching crate shows type None and an empty label rather than
            // failing.
            m_crateIcon.CrateType = crate != null ? crate.CrateType : Crate.Type.None;
            m_reward.text = crate != null ? crate.LocalisedName : string.Empty;
        }
        else
        {
            m_currencyIcon.sprite = ad.IsPremiumCurrency ? Game.Palette.PremiumCurrencyImage : Game.Palette.SoftCurrencyImage;
            m_reward.text = ad.Amount.ToString("N0");
        }
    }
}
