/*
 * Keeps one indicator per scroller item under the indicator parent. SetNumItemsInScroll reuses
 * existing children, clones the template for the rest, rebuilds the list that SetIndexSelected
 * walks, and selects index 0. Awake must run before either call, because it creates that list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class F1ScrollRectPageIndicatorGroup : MonoBehaviour
{
    [SerializeField] private GameObject m_pageIndicatorTemplate;
    [SerializeField] private LayoutGroup m_indicatorParent;
    private List<F1ScrollRectPageIndicator> m_spawnedIndicators;

    public void Awake()
    {
        m_spawnedIndicators = new List<F1ScrollRectPageIndicator>();
    }

    public void SetNumItemsInScroll(int numItems)
    {
        // Spawn indicator objects
        for (int i = m_indicatorParent.transform.childCount; i > numItems; --i)
        {
            if (i > 0)
            {
                Destroy(m_indicatorParent.transform.GetChild(i - 1).gameObject);
            }
        }

        m_spawnedIndicators.Clear();
        // The template is active only while cloning, so clones start active and the template
        // itself stays hidden afterwards.
        m_pageIndicatorTemplate.SetActive(true);
        for (int i = 0; i < numItems; ++i)
        {
            GameObject indicator = null;
            if (i < m_indicatorParent.transform.childCount)
            {
                indicator = m_indicatorParent.transform.GetChild(i).gameObject;
            }
            else
            {
                indicator = Instantiate<GameObject>(m_pageIndicatorTemplate, m_indicatorParent.transform);
            }

            if (indicator != null)
            {
                m_spawnedIndicators.Add(indicator.GetComponent<F1ScrollRectPageIndicator>());
            }
        }
        m_pageIndicatorTemplate.SetActive(false);

        // Set default index to zero
        SetIndexSelected(0);
    }

    /// <summary>
    /// Turns on only the indicator whose position equals index. An index outside the list turns
    /// every dot off.
    /// </summary>
    public void SetIndexSelected(int index)
    {
        for (int i = 0; i < m_spawnedIndicators.Count; ++i)
        {
            m_spawnedIndicators[i].SetSelected(index == i);
        }
    }
}
