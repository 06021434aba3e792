/*
 * Animates a ScrollRect's content localPosition to a target over m_duration seconds, shaped by
 * m_ease. ScrollTo either starts the scroll at once or after a coroutine wait. StartScroll only
 * records the start state. Update moves the content each frame, then snaps it to the target and
 * runs the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public partial class ScrollRectAnimator: MonoBehaviour
{
    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private float m_duration;
    [SerializeField] private AnimationCurve m_ease;

    private Action m_onFinish;
    private bool m_isAnimating;
    private float m_timer;

    /// <summary>
    /// Checks if the scrollrect is at the top
    /// </summary>
    public bool IsAtTop => m_scrollRect.content.localPosition.y <= 0;
    public bool IsAtLeft => m_scrollRect.content.localPosition.x <= 0;

    /// <summary>
    /// Starts scrolling based on the target position provided
    /// </summary>
    public void ScrollTo(Vector3 targetPosition, float delay = 0f, Action onFinish = null)
    {
        // A positive delay defers the start through a coroutine; a delay of zero or less starts
        // the scroll in this call.
        if (delay > 0f)
        {
            StartCoroutine(DelayedStartScroll(targetPosition,delay, onFinish));
        }
        else
        {
            StartScroll(targetPosition, onFinish);
        }
    }

    private IEnumerator DelayedStartScroll(Vector3 targetPosition, float delay = 0f, Action onFinish = null)
    {
        yield return new WaitForSeconds(delay);
        StartScroll(targetPosition, onFinish);
    }

    private void StartScroll(Vector3 targetPosition, Action onFinish = null)
    {
        // Calling this while a scroll is running restarts from the current position and replaces
        // the pending callback, so the earlier callback never fires.
        m_timer = 0f;
        m_targetPosition = targetPosition;
        // The start is captured here rather than in ScrollTo, so a delayed scroll begins from
        // wherever the content sits once the wait ends.
        m_startPosition = m_scrollRect.content.localPosition;
        m_onFinish = onFinish;
        m_isAnimating = true;
    }

    /// <summary>
    /// Moves scroll content based on the target position, duration, and anim curve
    /// </summary>
    private void Update()
    {
        if(m_isAnimating)
        {
            // The curve is sampled before the timer advances, so its input runs from 0 to just
            // under 1; with a duration of 0.5 and 0.1 s frames it samples about 0, 0.2, 0.4, 0.6
            // and 0.8.
            m_scrollRect.content.localPosition = Vector3.Lerp(m_startPosition, m_targetPosition, m_ease.Evaluate(m_timer / m_duration));
            m_timer += Time.deltaTime;

            if (m_timer >= m_duration)
            {
                // This snap covers the final step, because the last sample was taken before the
                // timer reached m_duration.
                m_scrollRect.content.localPosition = m_targetPosition;
                m_isAnimating = false;
                // The flag is cleared before the callback runs, so the callback can start another
                // scroll.
                m_onFinish?.Invoke();
            }
        }
    }
}
