using System;
using System.Linq;
using UnityEngine;

namespace Host
{
    // The home screen and its popups: the crate slots, the offer panel, the crate info and reveal
    // popups, watch-to-earn, the news carousel, the opt-in form.
    public partial class FirstScene
    {
        partial void DressHome(string name, GameObject prefab)
        {
            switch (name)
            {
                case nameof(ScreenNames.HomeScreen):
                    HomeScreen(prefab.GetComponent<UIHomeScreen>());
                    break;
                case nameof(PopupNames.CrateInfoPopup):
                    CrateIcon(prefab.GetComponentInChildren<UICrateIcon>(true));
                    Part(prefab.GetComponent<UICrateInfoPopup>(), "m_timeToUnlock").AddComponent<ZalnoviaTextPro>();
                    break;
                case nameof(PopupNames.OpenCratePopup):
                    CrateIcon(prefab.GetComponentInChildren<UICrateIcon>(true));
                    break;
                case nameof(PopupNames.WTEPopup):
                    WtePopup(prefab.GetComponent<UIWTEPopup>());
                    break;
                case nameof(PopupNames.OptInPopup):
                    // The form alone: the popup shows its success layout and its error when they apply.
                    prefab.GetComponent<UIOptInPopup>().m_successLayout.SetActive(false);
                    prefab.GetComponent<UIOptInPopup>().m_error.SetActive(false);
                    // The fields' headers and inputs, in red where they are wrong.
                    prefab.GetComponent<UIOptInPopup>().m_headerColor = Color.white;
                    prefab.GetComponent<UIOptInPopup>().m_headerErrorColor = Color.red;
                    prefab.GetComponent<UIOptInPopup>().m_inputBackgroundColor = Color.white;
                    prefab.GetComponent<UIOptInPopup>().m_inputBackgroundErrorColor = new Color(1f, 0.8f, 0.8f);
                    break;
                case nameof(PopupNames.NewsCarouselPopup):
                    NewsCarousel(prefab.GetComponent<UINewsCarouselPopup>());
                    break;
                case nameof(PopupNames.NewSpecialOfferPopup):
                    OfferItem(prefab.GetComponentInChildren<UIStoreOfferItem>(true));
                    break;
            }
        }

        /// <summary>
        /// The home screen: the first crate slot under the crates' parent (the screen copies it
        /// for the other three), the offer panel with its tile, the timers' texts, the texts of
        /// the popups that say a crate is not there yet.
        /// </summary>
        private void HomeScreen(UIHomeScreen home)
        {
            Transform crates = Part(home, "m_cratesParent").transform;
            GameObject slot = Part(home, "m_cratePrefab");
            slot.name = "CrateSlot1";
            slot.transform.SetParent(crates, false);
            CrateSlot(slot.AddComponent<UICrateSlot>());
            Set(Part(home, "m_offerPanel").AddComponent<UIHomeOfferPanel>(), "m_homeScreen", home);
            foreach (string timer in new[] { "m_freeCrateTimer", "m_offerPanelTimer", "m_wteCountdownTimer" })
            {
                Part(home, timer).AddComponent<ZalnoviaTextPro>();
            }
            Set(home, "m_noFreeCratePopup", Popup(LocalisationKeys.POPUP_FREE_CRATE_NOT_READY_TITLE, LocalisationKeys.POPUP_FREE_CRATE_NOT_READY_TEXT));
            Set(home, "m_noRaceCratePopup", Popup(LocalisationKeys.POPUP_NO_RACE_CRATE_TITLE, LocalisationKeys.POPUP_NO_RACE_CRATE_TEXT));
        }

        /// <summary>
        /// A crate slot: its timer's text, the crate icon with a picture per crate type.
        /// </summary>
        private void CrateSlot(UICrateSlot slot)
        {
            Fill(slot, slot.gameObject, 1);
            Part(slot, "m_timer").AddComponent<ZalnoviaTextPro>();
            CrateIcon(slot.GetComponentInChildren<UICrateIcon>(true));
        }

        /// <summary>
        /// The watch-to-earn popup: the template of an advert of the list (the popup copies it
        /// into the list's parent, which it empties first), the last advert, the timer's text, the
        /// format of the next advert's reward.
        /// </summary>
        private void WtePopup(UIWTEPopup popup)
        {
            GameObject template = Part(popup, "m_adTemplate");
            var ad = template.AddComponent<UIWTEAdListItem>();
            Set(ad, "m_animator", template.AddComponent<Animator>());
            Fill(ad, template, 1);
            foreach (UICrateIcon icon in popup.GetComponentsInChildren<UICrateIcon>(true))
            {
                CrateIcon(icon);
            }
            Part(popup, "m_wteTimer").AddComponent<ZalnoviaTextPro>();
            ((ZalnoviaText)Field(popup, "m_earnReward")).text = "{0}";
        }

        /// <summary>
        /// The news carousel: its content item, copied per page, shows a page by copying the offer
        /// or the news template into itself; a dot per page.
        /// </summary>
        private void NewsCarousel(UINewsCarouselPopup popup)
        {
            F1ScrollRect carousel = popup.GetComponentInChildren<F1ScrollRect>(true);
            GameObject dot = Part(carousel.GetComponentInChildren<F1ScrollRectPageIndicatorGroup>(true), "m_pageIndicatorTemplate");
            Fill(dot.AddComponent<F1ScrollRectPageIndicator>(), dot, 1);
            GameObject item = Part(carousel, "m_contentItem");
            var page = item.AddComponent<UINewsCarouselItem>();
            Fill(page, item, 1);
            Set(page, "m_newsOfferPopup", popup);
            GameObject offer = Part(page, "m_offerItemTemplate");
            OfferItem(offer.AddComponent<UIStoreOfferItem>());
            GameObject news = Part(page, "m_newsItemTemplate");
            Fill(news.AddComponent<UINewsCampaignItem>(), news, 1);
            Part(news.GetComponent<UINewsCampaignItem>(), "m_endDateTimer").AddComponent<ZalnoviaTextPro>();
            // The templates wait outside the page, which empties itself before each copy.
            foreach (GameObject template in new[] { offer, news })
            {
                template.transform.SetParent(carousel.transform, false);
                template.SetActive(false);
            }
        }

        /// <summary>
        /// An offer as the store shows it: each item's title under a parent of its own (shown or
        /// hidden with the item), the timer's text.
        /// </summary>
        private void OfferItem(UIStoreOfferItem offer)
        {
            Fill(offer, offer.gameObject, 1);
            foreach (string title in new[] { "m_leftItemTitle", "m_centerItemTitle", "m_rightItemTitle" })
            {
                GameObject parent = Child(offer.gameObject, title.Replace("Title", string.Empty), typeof(RectTransform));
                Part(offer, title).transform.SetParent(parent.transform, false);
            }
            Part(offer, "m_dealEndsTimer").AddComponent<ZalnoviaTextPro>();
        }

        /// <summary>
        /// A crate's picture: one (blank) sprite per crate type.
        /// </summary>
        private void CrateIcon(UICrateIcon icon)
        {
            Set(icon, "m_sprites", ((Crate.Type[])Enum.GetValues(typeof(Crate.Type))).Where(type => type != Crate.Type.None)
                .Select(type => new UICrateIcon.CrateSprite { Type = type, Sprite = Art<Sprite>("Crates/" + type) }).ToArray());
        }

        /// <summary>
        /// The blank object the scene gave a component's field (a child named after it).
        /// </summary>
        private static GameObject Part(Component owner, string field)
        {
            return owner.transform.Find(field).gameObject;
        }
    }
}
