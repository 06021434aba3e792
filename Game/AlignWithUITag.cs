/*
 * Stretches this RectTransform over another UI element found by tag, by setting its anchors to the
 * target's on-screen rectangle. Before setup, a canvas change starts a coroutine that waits for
 * screens and then calls Setup. Setup broadcasts a FindUITag event carrying the tag and this
 * searcher. Each reply comes back through OnFoundTarget, which chooses between competing targets
 * and calls MoveTo. After setup, canvas changes only copy the canvas's enabled state onto this
 * component, and m_onFrameUpdate makes Update repeat MoveTo every frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class AlignWithUITag : UIBehaviour, ITagSearcher
{
    [SerializeField]
    string m_customTag;

    [Tooltip("Enable this option to track a UI element that is changing position (for example, due to an animation or scroller). NOTE: On frame update is more expensive, so leave it disabled for UI with a fixed position.")]
    [SerializeField]
    private bool m_onFrameUpdate;
    
    public UITagNames Tag => m_targetTagName.Value;
    
    /// <summary>
    /// Becomes true once Setup runs with an enabled canvas, and then follows canvas.enabled.
    /// </summary>
    bool m_state;
    bool m_hasTarget;
    bool m_hasRect;

    RectTransform m_rect;
    RectTransform m_target;

    IEnumerator m_coroutine;
    Canvas m_canvas;

    [SerializeField]
    UITagNamesClass m_targetTagName = new UITagNamesClass(UITagNames.None);

    protected override void OnCanvasHierarchyChanged()
    {
        // Not set up yet, so restart the delayed setup; a coroutine is only started on an active
        // object.
        if (!m_state)
        {
            enabled = true;
            if (m_coroutine != null)
            {
                StopCoroutine(m_coroutine);
            }
            if (gameObject.activeInHierarchy)
            {
                m_coroutine = SetupNextFrame();
                StartCoroutine(m_coroutine);
            }

        }
        else
        {
            if (m_canvas != null)
            {
                // Once set up, the component is enabled or disabled to match the canvas.
                m_state = m_canvas.enabled;
                if (enabled != m_state)
                {
                    enabled = m_state;
                }
            }
        }
        base.OnCanvasHierarchyChanged();
    }

    void Update()
    {
        if (m_onFrameUpdate && m_target != null)
        {
            MoveTo();
        }
    }

    public void OnFoundTarget(RectTransform target, string tag)
    {
        // A true result keeps the current target and drops this reply; with no current target the
        // reply is always taken.
        if (m_hasTarget && ResolveTagConflict(target))
        {
            return;
        }
        m_target = target;
        m_hasTarget = m_target != null;

        if (m_hasTarget)
        {
            var canvas = m_target.GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                // Copies the target canvas's plane distance so both canvases sit at the same depth
                // from their camera.
                m_canvas.planeDistance = canvas.planeDistance;
            }

            if (!m_hasRect)
            {
                m_rect = GetComponent<RectTransform>();
                m_hasRect = true;
            }
            
            MoveTo();
        }
    }

    public void SetCustomTag(string tag)
    {
        m_targetTagName = new UITagNamesClass(UITagNames.Custom);
        m_customTag = tag;
        Setup();
    }

    public void ClearTag()
    {
        m_customTag = string.Empty;
        m_target = null;
        m_hasTarget = false;
    }
    
    void Setup()
    {
        if (m_canvas == null)
        {
            m_canvas = GetComponentInParent<Canvas>();
        }

        if (m_canvas != null && m_canvas.enabled)
        {
            m_state = true;
            if (m_targetTagName.Value != UITagNames.None && (m_targetTagName.Value != UITagNames.Custom || !string.IsNullOrEmpty(m_customTag)))
            {
                FindTarget();
                if (m_target == null)
                {
                    Debug.LogError($"Unable to find target with UITag: {m_customTag}, {m_targetTagName.Value}");
                }
            }
        }
    }

    void FindTarget()
    {
        string tag;
        if (m_targetTagName.Value == UITagNames.Custom)
        {
            tag = m_customTag;
        }
        else
        {
            tag = m_targetTagName.Value.ToString();
        }
        // Clearing first means the first reply to this search is taken without conflict checks.
        m_target = null;
        m_hasTarget = false;
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.FindUITag, tag, this);
    }
    
    void MoveTo()
    {
        m_rect.pivot = new Vector2(0.5f, 0.5f);
        
        Vector3[] targetCorners = {
            Vector3.zero,
            Vector3.zero,
            Vector3.zero,
            Vector3.zero
        };
        m_target.GetWorldCorners(targetCorners);

        if (UICameraController.Camera != null)
        {
            targetCorners[0] = UICameraController.Camera.WorldToScreenPoint(targetCorners[0]);
            targetCorners[1] = UICameraController.Camera.WorldToScreenPoint(targetCorners[1]);
            targetCorners[2] = UICameraController.Camera.WorldToScreenPoint(targetCorners[2]);
            targetCorners[3] = UICameraController.Camera.WorldToScreenPoint(targetCorners[3]);
        }
        
        // Anchors are screen fractions of corner 0 (bottom-left) and corner 2 (top-right); on a
        // 1000x500 screen, corner 0 at (250,100) gives anchorMin (0.25,0.2).
        m_rect.anchorMin = new Vector2(targetCorners[0].x / Screen.width, targetCorners[0].y / Screen.height);
        m_rect.anchorMax = new Vector2(targetCorners[2].x / Screen.width, targetCorners[2].y /Screen.height);
    }

    bool ResolveTagConflict(RectTransform target)
    {
        // Returns true to keep the current target. A null candidate always loses; if both are
        // under screens, the current one wins only when its screen is open and the new one's is
        // closed.
        if (target == null)
        {
            return true;
        }
        var hasScreen = m_target.GetComponentInParent<ZalnoviaScreenBase>();
        var newScreen = target.GetComponentInParent<ZalnoviaScreenBase>();

        if (hasScreen != null && newScreen != null)
        {
            if (hasScreen.IsOpen && !newScreen.IsOpen)
            {
                return true;
            }
        }
        else
        {
            // If either lacks a screen, the candidate loses when its screen is closed or the
            // current screen is open; a current target outside any screen loses to one in an open
            // screen.
            if (newScreen != null && !newScreen.IsOpen)
            {
                return true;
            }
            
            if (hasScreen != null && hasScreen.IsOpen)
            {
                return true;
            }
        }
        return false;
    }

    IEnumerator SetupNextFrame()
    {
        var count = 0;
        // Waits while screens are pending, for at most 100 frames, then to the end of the frame.
        while (GestureController.WaitingForScreens && count < 100)
        {
            count += 1;
            yield return null;
        }

        yield return new WaitForEndOfFrame();
        Setup();
    }
}
