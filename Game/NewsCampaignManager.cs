/*
 * Holds news campaigns keyed by string and turns Helpshift inbox messages into NewsCampaign
 * objects for display. Each NewsCampaign reads its title, images and dates from the message, takes
 * optional extra fields from a JSON body, and maps the message's first action to a
 * NewsCampaignActionType.
 */
using System.Collections.Generic;
using Helpshift;
using System;
using UnityEngine;

public class NewsCampaignManager : MonoBehaviour
{
    public enum NewsCampaignActionType
    {
        None,
        OpenURL,
        OpenAppStore,
        DeepLink,
        ShowSupportFAQs
    }

    /// <summary>
    /// Starts with an empty dictionary so that lookups work before any campaign is added.
    /// </summary>
    public NewsCampaignManager()
    {
        CurrentCampaigns = new Dictionary<string, NewsCampaign>();
    }

    public Dictionary<string, NewsCampaign> CurrentCampaigns { get; private set; }

    public void Refresh()
    {
    }

    public void NewsCampaignPressed(string campaignID)
    {
    }

    /// <summary>
    /// Returns the entry at position index in the dictionary's enumeration order, or null when
    /// index is not below the count. The first MoveNext reaches entry 0 and each loop pass advances
    /// one more, so index 2 moves three times and returns the third entry.
    /// </summary>
    public NewsCampaign GetCampaignByIndex(int index)
    {
        if (index < CurrentCampaigns.Count)
        {
            Dictionary<string, NewsCampaign>.Enumerator iter = CurrentCampaigns.GetEnumerator();
            iter.MoveNext();

            for (int i = index; i > 0; i--)
            {
                iter.MoveNext();
            }

            return iter.Current.Value;
        }

        return null;
    }

    public class NewsCampaign
    {
        public NewsCampaign(HelpshiftInboxMessage message)
        {
            Title = message.GetTitle();

            var body = message.GetBody();

            // A body that decodes to a JSON object supplies priority, subtitle, description and
            // badge, each with a default when its key is absent: priority 1000, strings empty. Any
            // other body is used whole as the description, with subtitle and badge left null.
            var jsonDictionary = MiniJSON.Decode(body) as IDictionary<string, object>;
            if (jsonDictionary != null)
            {
                ResponseHelper b = new ResponseHelper(jsonDictionary);
                Priority = b.GetInt("priority", 1000);
                Subtitle = b.GetString("subtitle", string.Empty);
                Description = b.GetString("description", string.Empty);
                BadgeText = b.GetString("badge", string.Empty);
            }
            else
            {
                Description = message.GetBody();
                Priority = 1000;
                Subtitle = null;
                BadgeText = null;
            }

            // The created-at value is passed to DateTime as a tick count.
            StartDate = new DateTime(message.GetCreatedAt());

            ButtonText = message.GetActionTitle(0);
            BackgroundImageURL = message.GetCoverImageFilePath();
            IconImageURL = message.GetIconImageFilePath();
            
            ButtonActionData = message.GetActionData(0);

            // Without button text no action is assigned, whatever action type the message carries.
            // Unrecognised action types also keep the default None.
            if (String.IsNullOrEmpty(ButtonText))
            {
                ButtonAction = NewsCampaignActionType.None;
            }
            else
            {
                switch (message.GetActionType(0))
                {
                    case HelpshiftInboxMessageActionType.OPEN_DEEP_LINK:
                        ButtonAction = NewsCampaignActionType.DeepLink;

                        // A deep link whose data begins with http in any letter case is treated as
                        // a web address instead, so data starting with HTTPS also becomes OpenURL.
                        if (ButtonActionData.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        {
                            ButtonAction = NewsCampaignActionType.OpenURL;
                        }

                        
                        break;
                    case HelpshiftInboxMessageActionType.SHOW_FAQS:
                        ButtonAction = NewsCampaignActionType.ShowSupportFAQs;
                        break;

                    case HelpshiftInboxMessageActionType.SHOW_ALERT_TO_RATE_APP:
                        ButtonAction = NewsCampaignActionType.OpenAppStore;
                        break;

                    default:
                        break;
                }
            }

            if (message.HasExpiryTimestamp())
            {
                EndDate = new DateTime(message.GetExpiryTimeStamp());
            }
            else
            {
                // DateTime.MinValue marks a campaign that has no expiry.
                EndDate = DateTime.MinValue;
            }
        }

        public string ID { get; private set; }

        public string Title { get; private set; }

        public string NewsCategoryName { get; private set; }

        public string Subtitle { get; private set; }

        public string Description { get; private set; }

        public string BadgeText { get; private set; }

        public string BackgroundImageURL { get; private set; }
        public string IconImageURL { get; private set; }

        public string ButtonText { get; private set; }

        public string ButtonActionData { get; private set; }

        public NewsCampaignActionType ButtonAction { get; private set; }

        public int Priority { get; private set; }

        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }
    }
}
