/*
 * Fills one scroll-list entry from the news campaign at the given index, then loads that
 * campaign's background image over the network. SetIndex copies the text fields and hides the
 * badge when its text is null or empty. It hides the countdown when EndDate is DateTime.MinValue.
 * It starts the GetTexture coroutine last, so the text is in place before the image arrives. On a
 * successful download, GetTexture puts the texture on a copy of the background's material and
 * resizes the image vertically to keep the texture's proportions.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using NewsCampaign = NewsCampaignManager.NewsCampaign;

public class UINewsCampaignItem : F1ScrollRectItem
{
    [SerializeField] private ZalnoviaTextPro m_titleText;
    [SerializeField] private ZalnoviaTextPro m_subTitle;
    [SerializeField] private GameObject m_badgeObject;
    [SerializeField] private ZalnoviaText m_badgeText;
    [SerializeField] private ZalnoviaTextPro m_buttonText;
    [SerializeField] private ZalnoviaText m_descriptionText;
    [SerializeField] private ZalnoviaImage m_background;
    [SerializeField] private GameObject m_endDateObject;
    [SerializeField] private CountdownTimer m_endDateTimer;
    [SerializeField] private ZalnoviaText m_offerDate;

    public Action<StoreOfferItem, UIStoreOfferItem> OnClickPurchase;

    public override bool SetIndex(int index)
    {
        NewsCampaign campaign = Game.NewsCampaignManager.GetCampaignByIndex(index);
        m_titleText.SetText(campaign.Title);
        m_buttonText.text = campaign.ButtonText;
        m_descriptionText.text = campaign.Description;
        m_offerDate.text = campaign.StartDate.ToShortDateString();

        // Both branches write the subtitle, so it never keeps text from an earlier SetIndex call.
        if (!String.IsNullOrEmpty(campaign.Subtitle))
        {
            m_subTitle.SetText(campaign.Subtitle);
        }
        else
        {
            m_subTitle.SetText(string.Empty);
        }

        if (!String.IsNullOrEmpty(campaign.BadgeText))
        {
            m_badgeObject.SetActive(true);
            m_badgeText.text = campaign.BadgeText;
        }
        else
        {
            m_badgeObject.SetActive(false);
        }

        // DateTime.MinValue marks a campaign with no end date, and in that case no countdown is
        // shown.
        if (campaign.EndDate != DateTime.MinValue)
        {
            m_endDateObject.SetActive(true);
            m_endDateTimer.TargetDate = campaign.EndDate;
        }
        else
        {
            m_endDateObject.SetActive(false);
        }

        StartCoroutine(GetTexture(campaign.BackgroundImageURL));
        
        return true;
    }

    public IEnumerator GetTexture(string texture) {
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(texture);
        yield return www.SendWebRequest();
     
        // A failed request is only logged, so the background keeps whatever sprite and material it
        // already had.
        if(www.isNetworkError || www.isHttpError) {
            Debug.Log(www.error);
        }
        else {
            // The material is copied so that changing its texture affects only this item and not
            // other images that share the original material.
            Material newMat = Instantiate(m_background.material);
            newMat.mainTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
            
            // calcHeightRatio is the texture width over 650, and calcWidth is the texture height
            // divided by that ratio, which is the height the image has when scaled to 650 wide.
            // For example, a 1300x800 texture gives 2 and then 400, and 400 is applied to the
            // vertical axis.
            float calcHeightRatio = ((DownloadHandlerTexture)www.downloadHandler).texture.width / 650f;
            float calcWidth = ((DownloadHandlerTexture)www.downloadHandler).texture.height / calcHeightRatio;
            
            m_background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, calcWidth);
            
            m_background.sprite = null;
            m_background.material = newMat;
        }
    }
}
