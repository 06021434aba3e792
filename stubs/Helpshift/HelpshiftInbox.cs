// Stand-in for the Helpshift SDK's inbox (Helpshift.HelpshiftInbox, HelpshiftInboxMessage and
// HelpshiftInboxMessageActionType). The support service is not here, so no message reaches the
// inbox.
using System.Collections.Generic;

namespace Helpshift
{
    public enum HelpshiftInboxMessageActionType
    {
        UNKNOWN,
        OPEN_DEEP_LINK,
        SHOW_FAQS,
        SHOW_ALERT_TO_RATE_APP,
    }

    public class HelpshiftInbox
    {
        private static HelpshiftInbox s_instance;

        /// <summary>
        /// Nothing in this stub ever adds to this list, so the inbox always stays empty and every
        /// lookup finds nothing, unlike the Helpshift SDK, whose inbox fills with campaign messages
        /// sent from the Helpshift service.
        /// </summary>
        private readonly List<HelpshiftInboxMessage> m_messages = new List<HelpshiftInboxMessage>();

        public static HelpshiftInbox getInstance()
        {
            if (s_instance == null)
            {
                s_instance = new HelpshiftInbox();
            }
            return s_instance;
        }

        public List<HelpshiftInboxMessage> GetAllInboxMessages()
        {
            return new List<HelpshiftInboxMessage>(m_messages);
        }

        public HelpshiftInboxMessage GetInboxMessage(string messageIdentifier)
        {
            return m_messages.Find(message => message.Identifier == messageIdentifier);
        }

        public void MarkInboxMessageAsRead(string messageIdentifier)
        {
            HelpshiftInboxMessage message = GetInboxMessage(messageIdentifier);
            if (message != null)
            {
                message.IsRead = true;
            }
        }

        public void MarkInboxMessageAsSeen(string messageIdentifier)
        {
            HelpshiftInboxMessage message = GetInboxMessage(messageIdentifier);
            if (message != null)
            {
                message.IsSeen = true;
            }
        }

        public void DeleteInboxMessage(string messageIdentifier)
        {
            m_messages.RemoveAll(message => message.Identifier == messageIdentifier);
        }

        internal int UnreadCount
        {
            get { return m_messages.FindAll(message => !message.IsRead).Count; }
        }
    }

    /// <summary>
    /// The game reads a message through the Get methods.
    /// </summary>
    public class HelpshiftInboxMessage
    {
        public class MessageAction
        {
            public string Title { get; set; }
            public HelpshiftInboxMessageActionType Type { get; set; }
            public string Data { get; set; }
        }

        public string Identifier { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public long CreatedAt { get; set; }
        /// <summary>
        /// Null when the message does not expire.
        /// </summary>
        public long? ExpiryTimeStamp { get; set; }
        public string CoverImageFilePath { get; set; }
        public string IconImageFilePath { get; set; }
        public List<MessageAction> Actions { get; } = new List<MessageAction>();
        public bool IsRead { get; set; }
        public bool IsSeen { get; set; }

        public string GetTitle()
        {
            return Title;
        }

        public string GetBody()
        {
            return Body;
        }

        public long GetCreatedAt()
        {
            return CreatedAt;
        }

        public bool HasExpiryTimestamp()
        {
            return ExpiryTimeStamp.HasValue;
        }

        public long GetExpiryTimeStamp()
        {
            return ExpiryTimeStamp.GetValueOrDefault();
        }

        public string GetCoverImageFilePath()
        {
            return CoverImageFilePath;
        }

        public string GetIconImageFilePath()
        {
            return IconImageFilePath;
        }

        /// <summary>
        /// Null when the message has no action at this index.
        /// </summary>
        public string GetActionTitle(int index)
        {
            return index >= 0 && index < Actions.Count ? Actions[index].Title : null;
        }

        public HelpshiftInboxMessageActionType GetActionType(int index)
        {
            return index >= 0 && index < Actions.Count ? Actions[index].Type : HelpshiftInboxMessageActionType.UNKNOWN;
        }

        public string GetActionData(int index)
        {
            return index >= 0 && index < Actions.Count ? Actions[index].Data : null;
        }
    }
}
