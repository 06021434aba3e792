/*
 * Pooled scene object tagged with its pool type. ReturnAfter arms a timer that Update checks each
 * frame, and Return hands the item back to the PoolManager.
 */
using UnityEngine;

public class PoolItem : MonoBehaviour
{
    public enum PoolType
    {
        None = -1,

        CoinFX = 0,
        FuelFX,
        StuntFX,
    }
    public PoolType m_type = PoolType.None;

    private float m_returnTime;
    private bool m_autoReturn;

    private void Update()
    {
        if (m_autoReturn && Time.time > m_returnTime)
            Return();
    }

    /// <summary>Returns the item to the pool.</summary>
    public void Return()
    {
        var manager = Game.PoolManager;
        manager.ReturnItem(this);
    }

    public void ReturnAfter(float duration)
    {
        m_autoReturn = true;
        // For example, ReturnAfter(2) at Time.time 10 returns the item on the first frame after
        // time 12.
        m_returnTime = Time.time + duration;
    }

    public void Reset()
    {
        m_autoReturn = false;
    }
}
