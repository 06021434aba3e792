/*
 * Turns one carousel slot into a news, social-login or special-offer entry. SetIndex destroys the
 * slot's current children and asks the popup for the details at that index. It then instantiates
 * the matching template under this transform, activates it and hands the details' own Index to the
 * child's SetIndex. If the type matches none of the three, no child is created and false is
 * returned.
 */
using UnityEngine;

public class UINewsCarouselItem : F1ScrollRectItem
{
    [SerializeField] private GameObject m_offerItemTemplate;
    [SerializeField] private GameObject m_newsItemTemplate;
    [SerializeField] private GameObject m_socialLoginItemTemplate;
    
    [SerializeField] private UINewsCarouselPopup m_newsOfferPopup;
    
    public override bool SetIndex(int index)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            // Destroy takes effect after the current frame, so childCount stays the same during
            // the loop and every old child is reached.
            Destroy(transform.GetChild(i).gameObject);
        }

        UINewsCarouselPopup.HomeScreenNewsCarouselDetails carouselItemDetails = m_newsOfferPopup.GetCarouseItemDetails(index);
        GameObject itemToInject = null;
        
        if (carouselItemDetails.Type == UINewsCarouselPopup.HomeScreenNewsCarousel.News)
        {
            itemToInject = Instantiate(m_newsItemTemplate, transform);
        }
        else if (carouselItemDetails.Type == UINewsCarouselPopup.HomeScreenNewsCarousel.SocialLogin)
        {
            itemToInject = Instantiate(m_socialLoginItemTemplate, transform);
        }
        else if (carouselItemDetails.Type == UINewsCarouselPopup.HomeScreenNewsCarousel.SpecialOffer)
        {
            itemToInject = Instantiate(m_offerItemTemplate, transform);
        }


        if (itemToInject != null)
        {
            itemToInject.SetActive(true);

            // The child receives carouselItemDetails.Index, its index within its own kind of
            // content, not the carousel index.
            itemToInject.GetComponent<F1ScrollRectItem>().SetIndex(carouselItemDetails.Index);

            return true;
        }
        
        
        return false;
    }
}
