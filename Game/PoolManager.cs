/*
 * Hands out and takes back PoolItems, mapping each PoolType to a Pool found under this object. The
 * first child of each pool is the template it clones from.
 */
using UnityEngine;

public class PoolManager : MonoBehaviour
{
    /// <summary>
    /// Filled in Start in hierarchy order, so pool i must be the pool for the PoolType with value
    /// i.
    /// </summary>
    private Pool[] m_pools;

    private void Start()
    {
        // Find all of the pools in the scene.
        m_pools = GetComponentsInChildren<Pool>(true);
    }

    public PoolItem GetItem(PoolItem.PoolType itemType)
    {
        int index = (int)itemType;
        // None (-1) and any value past the number of pools log an error and return null.
        if (index < 0 || index >= m_pools.Length)
        {
            Debug.LogError("No pool found for item type: " + itemType);
            return null;
        }

        var pool = m_pools[index];
        // Child 0 is the template and is never handed out; with more than one child, the last
        // child is returned.
        var poolTransform = pool.transform;

        // If this isn't empty return a free item
        if (poolTransform.childCount > 1)
            return poolTransform.GetChild(poolTransform.childCount - 1).GetComponent<PoolItem>();
        
        // Create a new item and log a warning to notify.
        var newObject = Object.Instantiate(poolTransform.GetChild(0).gameObject);
        // The clone has no parent, so it joins the pool only when it is returned.
        Debug.LogWarning("The " + itemType + " Pool is empty! Instantiating new prefab!");

        return newObject.GetComponent<PoolItem>();
    }

    public T GetItem<T>(PoolItem.PoolType itemType) where T : PoolItem
    {
        // A null result stays null, and an item of another subclass throws InvalidCastException.
        return (T)GetItem(itemType);
    }
    
    public void ReturnItem(PoolItem item)
    {
        int index = (int)item.m_type;
        if (index < 0 || index >= m_pools.Length)
        {
            Debug.LogError("No pool found for item type: " + item.m_type);
            return;
        }

        var itemParent = item.transform.parent;
        var pool = m_pools[index];
        var poolTransform = pool.transform;
        // An item already parented to its pool is left as it is. Otherwise its auto-return is
        // cleared and it is moved back under the pool.
        if (itemParent != poolTransform)
        {
            item.Reset();
            item.transform.SetParent(poolTransform);
        }
    }
}
