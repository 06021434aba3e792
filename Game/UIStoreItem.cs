/*
 * Holds the StoreItem given to SetItem and passes it, together with this view, to OnClickPurchase
 * when clicked.
 */
using System;
using UnityEngine;

public class UIStoreItem: MonoBehaviour
{
    public Action<StoreItem, UIStoreItem> OnClickPurchase;

    protected StoreItem item;

    public virtual void SetItem(StoreItem item)
    {
        this.item = item;
    }

    public virtual void ClickPurchase()
    {
        OnClickPurchase?.Invoke(item, this);
    }
}
