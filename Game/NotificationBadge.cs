/*
 * Setting Count writes the number to the label and shows the badge only for positive counts,
 * keeping it hidden while Game.FTUE reports IsFtueRunning.
 */
using UnityEngine;

public class NotificationBadge : MonoBehaviour
{
    [SerializeField] private ZalnoviaText m_label;

    public int Count
    {
        set
        {
            m_label.text = value.ToString();

            if(!Game.FTUE.IsFtueRunning)
            {
                gameObject.SetActive(value > 0);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
