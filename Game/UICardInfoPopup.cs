/*
 * Carries the data for a card info popup: which card to show, loaded by GUID at the player's
 * recorded level, with typed references for driver and component cards and two store-item flags.
 */
using UnityEngine;

public class UICardInfoPopup : ZalnoviaPopupBase<UICardInfoPopup.Data>
{
    //Data about what to show
    public class Data : ZalnoviaPopupData
    {
        public Data(LocalisationKeys title, LocalisationKeys body) : base(title, body)
        { }

        public Data(string guid) : base(LocalisationKeys.None, LocalisationKeys.None)
        {
            SetCard(guid);
        }

        public Card Card { get; protected set; }

        /// <summary>
        /// Cards of any other type leave both typed fields untouched.
        /// </summary>
        public void SetCard(string guid)
        {
            Card = Game.CardManager.GetCard(guid, Game.CardManager.GetCardRecordLevel(guid));
            if (Card is DriverCard)
                m_driver = (DriverCard)Card;
            else if (Card is ComponentCard)
                m_component = (ComponentCard)Card;
        }
        
        public DriverCard m_driver;

        public ComponentCard m_component;

        public bool m_isStoreItem;

        public bool m_isStoreItemSaved;

    }
}
