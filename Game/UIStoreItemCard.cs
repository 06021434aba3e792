/*
 * Shows a card offered in the store: its type and rarity, sold-out state, price and currency, and
 * a loot-card view built for the player's recorded level and amount of that card. The view is a
 * UILootCard found under the anchor, or instantiated once from the prefab, so repeated SetItem
 * calls reuse it. ShowCardPopup relies on SetItem having set m_lootCard.
 */
using UnityEngine;


public class UIStoreItemCard: UIStoreItem
{
    [SerializeField] private Transform m_cardAnchor;
    [SerializeField] private UILootCard m_cardPrefab;
    [SerializeField] private ZalnoviaText m_rarity;
    [SerializeField] private ZalnoviaText m_type;
    [SerializeField] private GameObject m_soldOut;

    [Header("Price")]
    [SerializeField] private GameObject m_buyButton;
    [SerializeField] private ZalnoviaTextPro m_price;
    [SerializeField] private ZalnoviaImage m_currencyType;


    private UILootCard m_lootCard;

    public override void SetItem(StoreItem item)
    {
        base.SetItem(item);

        CardManager manager = Game.CardManager;
        string cardId = item.ItemId;
        // This level-1 card only supplies the type and rarity labels; the loot card below uses the
        // recorded level.
        Card card = manager.GetCard(cardId, 1);

        int cardRecordAmount = manager.GetCardRecordAmount(cardId);
        // A record level of 0 or less is raised to 1, so the lookups below always ask for at least
        // level 1.
        int cardRecordLevel = Mathf.Max(manager.GetCardRecordLevel(cardId), 1);
        // The item is sold out once purchases reach the limit, for example 3 bought out of a
        // maximum of 3.
        bool isSoldOut = item.NumberPurchased >= item.MaxAmount;


        m_lootCard = m_cardAnchor.GetComponentInChildren<UILootCard>();

        if (m_lootCard == null)
        {
            m_lootCard = Instantiate(m_cardPrefab, m_cardAnchor);
            m_lootCard.transform.localPosition = Vector3.zero;
        }

        if (card != null)
        {
            m_type.text = card.GetTypeName();
            m_rarity.text = Game.Palette.GetRarityName(card.Rarity);
        }
        else
        {
            m_type.text = "NO CARD FOUND";
            m_rarity.text = "NO CARD FOUND";
        }

        m_soldOut.SetActive(isSoldOut);

        m_currencyType.sprite = item.IsPriceHardCurrency ? Game.Palette.PremiumCurrencyImage : Game.Palette.SoftCurrencyImage;
        m_price.text = item.Price.ToString("N0");
        // The buy button is hidden for free items and for sold-out ones.
        m_buyButton.gameObject.SetActive(item.Price > 0f && !isSoldOut);

        // Drivers and components use separate lookups. If a lookup fails, it logs an error and
        // leaves the loot card's earlier content in place, but the sold-out state is still
        // applied.
        if (manager.IsDriver(cardId))
        {
            DriverCard driver = manager.GetDriverCard(cardId, cardRecordLevel);
            if (driver != null)
            {
                m_lootCard.SetDriver(driver, cardRecordAmount, cardRecordLevel, true);
            }
            else
            {
                Debug.LogError(string.Format("Store card item - driver card is null: {0} ({1})", cardId, cardRecordLevel));
            }
        }
        else
        {
            ComponentCard component = manager.GetComponentCard(cardId, cardRecordLevel);
            if (component != null)
            {
                m_lootCard.SetItem(component, cardRecordAmount, cardRecordLevel, true);
            }
            else
            {
                Debug.LogError(string.Format("Store card item - component card is null: {0} ({1})", cardId, cardRecordLevel));
            }
        }

        m_lootCard.SetSoldOut(isSoldOut);
    }

    public void ShowCardPopup()
    {
        m_lootCard.ShowCardPopup(true);
    }
}
