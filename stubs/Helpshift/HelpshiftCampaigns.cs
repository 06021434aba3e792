// Stand-in for the Helpshift SDK's campaigns (Helpshift.Campaigns.HelpshiftCampaigns and the
// HelpshiftCampaignsListener the game implements). The support service is not here: the inbox
// screen does not open, properties go nowhere, and the unread count is counted from the messages
// a test put in HelpshiftInbox.
using System.Collections.Generic;

namespace Helpshift.Campaigns
{
    public interface HelpshiftCampaignsListener
    {
        void didReceiveUnreadMessagesCount(string count);
    }

    public class HelpshiftCampaigns
    {
        private static HelpshiftCampaigns s_instance;

        private HelpshiftCampaignsListener m_listener;

        public static HelpshiftCampaigns getInstance()
        {
            if (s_instance == null)
            {
                s_instance = new HelpshiftCampaigns();
            }
            return s_instance;
        }

        public void SetCampaignsDelegate(HelpshiftCampaignsListener listener)
        {
            m_listener = listener;
        }

        /// <summary>
        /// Answers through the listener, with the count of unread inbox messages.
        /// </summary>
        public void RequestUnreadMessagesCount()
        {
            if (m_listener != null)
            {
                m_listener.didReceiveUnreadMessagesCount(HelpshiftInbox.getInstance().UnreadCount.ToString());
            }
        }

        public void ShowInbox(Dictionary<string, object> config)
        {
        }

        public void AddProperties(Dictionary<string, object> properties)
        {
        }
    }
}
