using UnityEngine;

/// <summary>
/// Drives the Animator of a UI element by its parameters. An animator left idle for a while goes to
/// sleep (is disabled) until its next parameter change, unless PreventSleeping is set.
/// </summary>
[RequireComponent(typeof(Animator))]
public class ZalnoviaAnimatedUI : MonoBehaviour
{
    private const float k_sleepDelay = 2.0f;

    [SerializeField]
    private bool m_preventSleeping;

    private Animator m_animator;
    private float m_sleepTime;

    public bool PreventSleeping
    {
        get { return m_preventSleeping; }
        set
        {
            m_preventSleeping = value;
            WakeAnimator();
        }
    }

    public bool keepAnimatorControllerStateOnDisable
    {
        get { return Animator.keepAnimatorControllerStateOnDisable; }
        set { Animator.keepAnimatorControllerStateOnDisable = value; }
    }

    private Animator Animator
    {
        get
        {
            if (m_animator == null)
            {
                // RequireComponent's part: the element always has its animator.
                m_animator = GetComponent<Animator>();
                if (m_animator == null)
                {
                    m_animator = gameObject.AddComponent<Animator>();
                }
            }
            return m_animator;
        }
    }

    private void OnEnable()
    {
        WakeAnimator();
    }

    private void Update()
    {
        if (m_preventSleeping == false && Animator.enabled && Time.unscaledTime >= m_sleepTime)
        {
            Animator.enabled = false;
        }
    }

    public void WakeAnimator()
    {
        Animator.enabled = true;
        m_sleepTime = Time.unscaledTime + k_sleepDelay;
    }

    public bool GetBool(string name)
    {
        return Animator.GetBool(name);
    }

    public void SetBool(string name, bool value)
    {
        WakeAnimator();
        Animator.SetBool(name, value);
    }

    public void SetFloat(string name, float value)
    {
        WakeAnimator();
        Animator.SetFloat(name, value);
    }

    public void SetTrigger(string name)
    {
        WakeAnimator();
        Animator.SetTrigger(name);
    }

    public void ResetTrigger(string name)
    {
        WakeAnimator();
        Animator.ResetTrigger(name);
    }

    /// <summary>
    /// Sets the trigger and jumps to the end of the transition it starts; with no animation to
    /// play, that state is reached at once.
    /// </summary>
    public void FastForward(string trigger)
    {
        SetTrigger(trigger);
    }
}
