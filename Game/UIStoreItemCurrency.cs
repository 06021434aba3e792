/*
 * Shows a currency bundle: localised name, icon from Resources, amount, price, bonus percentage
 * and an optional tag. The bonus and tag badges are hidden when they have nothing to show.
 */
using UnityEngine;
public class UIStoreItemCurrency: UIStoreItem
{
    [SerializeField] private ZalnoviaText m_name;
    [SerializeField] private ZalnoviaImage m_icon;
    [SerializeField] private ZalnoviaText m_amount;

    [Header("Price")]
    [SerializeField] private GameObject m_buyButton;
    [SerializeField] private ZalnoviaTextPro m_price;

    [Header("Bonus Amount")]
    [SerializeField] private GameObject m_bonus;
    [SerializeField] private ZalnoviaText m_bonusAmount;

    [Header("Tag")]
    [SerializeField] private GameObject m_tag;
    [SerializeField] private ZalnoviaText m_tagText;

    public override void SetItem(StoreItem item)
    {
        base.SetItem(item);

        m_name.text = Game.Localise(item.DisplayName);
        m_icon.sprite = Resources.Load<Sprite>(item.DisplayIcon);
        m_amount.text = item.Amount.ToString("N0");
        m_price.text = item.FormattedPrice;
        // The price arrives as a preformatted string, and the buy button appears only when that
        // string is non-empty.
        m_buyButton.gameObject.SetActive(!string.IsNullOrEmpty(item.FormattedPrice));

        // A discount of 25 reads "25%". The badge is shown only when the discount is above zero,
        // though its text is always set.
        m_bonusAmount.text = string.Format("{0:N0}%", item.CurrencyPercentageDiscount);
        m_bonus.SetActive(item.CurrencyPercentageDiscount > 0);

        m_tagText.text = item.Tag;
        m_tag.SetActive(!string.IsNullOrEmpty(item.Tag));
    }
}
