using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The home screen's carousel of what is new: the current special offers, then the news campaigns.
/// </summary>
public class UINewsCarouselPopup : ZalnoviaScreenBase
{
    public enum HomeScreenNewsCarousel
    {
        SpecialOffer,
        News,
        SocialLogin
    }

    /// <summary>
    /// What a carousel page shows: its kind and the index in that kind's own list.
    /// </summary>
    public class HomeScreenNewsCarouselDetails
    {
        public HomeScreenNewsCarouselDetails(HomeScreenNewsCarousel type, int index)
        {
            Type = type;
            Index = index;
        }

        public HomeScreenNewsCarousel Type { get; private set; }
        public int Index { get; private set; }
    }

    [Header("News Carousel Popup")]
    [SerializeField] private F1ScrollRect m_carousel = null;

    private List<HomeScreenNewsCarouselDetails> m_items = new List<HomeScreenNewsCarouselDetails>();

    public override void OnWillTransitionIn()
    {
        base.OnWillTransitionIn();

        m_items.Clear();

        int numOffers = ZalnoviaSingleton<StoreManager>.Get.GetCurrentOffers().Count;
        for (int i = 0; i < numOffers; i++)
        {
            m_items.Add(new HomeScreenNewsCarouselDetails(HomeScreenNewsCarousel.SpecialOffer, i));
        }

        if (Game.NewsCampaignManager != null)
        {
            int numCampaigns = Game.NewsCampaignManager.CurrentCampaigns.Count;
            for (int i = 0; i < numCampaigns; i++)
            {
                m_items.Add(new HomeScreenNewsCarouselDetails(HomeScreenNewsCarousel.News, i));
            }
        }

        m_carousel.SpawnItems(m_items.Count);
    }

    public HomeScreenNewsCarouselDetails GetCarouseItemDetails(int index)
    {
        return m_items[index];
    }
}
