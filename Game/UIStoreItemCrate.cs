/*
 * Shows a crate store entry. Its name and price come from the store item; its icon, series and
 * rarity text come from the crate data found by the item's ID.
 */
using UnityEngine;

public class UIStoreItemCrate: UIStoreItem
{
    [SerializeField] private ZalnoviaText m_name;
    [SerializeField] private ZalnoviaImage m_icon;
    [SerializeField] private ZalnoviaText m_series;
    [SerializeField] private ZalnoviaText m_rarity;

    [Header("Price")]
    [SerializeField] private GameObject m_buyButton;
    [SerializeField] private ZalnoviaTextPro m_price;
    [SerializeField] private ZalnoviaImage m_currencyType;

    public override void SetItem(StoreItem item)
    {
        base.SetItem(item);

        Crate crateData = ZalnoviaSingleton<CrateManager>.Get.GetCrate(item.ItemId);
        // An unknown crate ID falls back to a standard series-1 crate with the localised
        // standard-crate name, so the series label reads "S1".
        Crate.Type crateType = crateData == null ? Crate.Type.Standard : crateData.CrateType;
        int crateSeries = crateData == null ? 1 : crateData.Series;
        string crateRarity = crateData == null ? Game.Localise(LocalisationKeys.STANDARD_CRATE) : crateData.LocalisedName;

        m_name.text = item.DisplayName;
        m_icon.sprite = Game.Palette.CrateIconClosed(crateType);
        m_series.text = "S" + crateSeries;
        m_rarity.text = crateRarity;

        m_price.text = item.Price.ToString("N0");
        m_currencyType.sprite = item.IsPriceHardCurrency ? Game.Palette.PremiumCurrencyImage : Game.Palette.SoftCurrencyImage;
        // There is no sold-out check here; any price above zero shows the button.
        m_buyButton.gameObject.SetActive(item.Price > 0f);
    }
}
