// Stand-in for the Helpshift SDK (Helpshift.HelpshiftSdk, HelpshiftUser and its Builder). The
// support service is not here: install, login, push and FAQ/conversation screens do nothing.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        private static HelpshiftSdk s_instance;

        public static HelpshiftSdk getInstance()
        {
            if (s_instance == null)
            {
                s_instance = new HelpshiftSdk();
            }
            return s_instance;
        }

        /// <summary>
        /// This method is empty in this stub, as is every method below, unlike the Helpshift SDK:
        /// nothing connects to the service, and no FAQ or conversation screen ever opens.
        /// </summary>
        public void install()
        {
        }

        public void login(HelpshiftUser user)
        {
        }

        public void login(string identifier, string name, string email)
        {
        }

        public void registerDeviceToken(string deviceToken)
        {
        }

        public void handlePushNotification(Dictionary<string, object> notification)
        {
        }

        public void showConversation(Dictionary<string, object> config)
        {
        }

        public void showFAQs(Dictionary<string, object> config)
        {
        }

        public void showFAQSection(string sectionPublishId, Dictionary<string, object> config)
        {
        }

        public void showSingleFAQ(string questionPublishId, Dictionary<string, object> config)
        {
        }

        public void onApplicationQuit()
        {
        }
    }

    public class HelpshiftUser
    {
        private HelpshiftUser()
        {
        }

        public class Builder
        {
            public Builder(string identifier, string email)
            {
            }

            public Builder setName(string name)
            {
                return this;
            }

            public HelpshiftUser build()
            {
                return new HelpshiftUser();
            }
        }
    }
}
