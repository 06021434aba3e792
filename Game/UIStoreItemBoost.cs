/*
 * Looks up the boost card by the item's ID. It shows the card's localised name and an icon loaded
 * from Resources using the path the card holds.
 */
using UnityEngine;

public class UIStoreItemBoost: UIStoreItem
{
    [SerializeField] private ZalnoviaText m_name;
    [SerializeField] private ZalnoviaImage m_icon;

    public override void SetItem(StoreItem item)
    {
        base.SetItem(item);

        // do boost item stuff
        CardManager manager = Game.CardManager;
        BoostCard boost = manager.GetBoostCard(item.ItemId);

        m_name.text = boost.LocalisedName;
        m_icon.sprite = Resources.Load<Sprite>(boost.Icon);
    }
}
