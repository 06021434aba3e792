using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of every screen, popup and overlay that ZalnoviaScreenManager loads from a prefab. The
/// manager opens and closes it; the transition that follows runs through the frame loop, one
/// step a frame and after Start: OnWillTransitionIn then OnHasTransitionedIn, or
/// OnWillTransitionOut then OnHasTransitionedOut, after which the canvases are hidden. The screen
/// object itself stays active, so a closed screen keeps its state and reopens without loading.
/// </summary>
public class ZalnoviaScreenBase : MonoBehaviour
{
    protected const string k_transitionIn = "TransitionIn";
    protected const string k_transitionOut = "TransitionOut";

    [SerializeField]
    private BackActionTypeClass m_backAction = new BackActionTypeClass(BackActionType.Default);

    /// <summary>
    /// Overlays shown with this screen; a screen coming in closes the overlays not listed here.
    /// </summary>
    [SerializeField]
    private OverlayNamesClass[] m_overlays = new OverlayNamesClass[0];

    [SerializeField]
    private bool m_ignoreRaycastBack;

    [SerializeField]
    private bool m_disableGameRendering;

    [SerializeField]
    private bool m_disableCameraTouch;

    /// <summary>
    /// Subscriptions added while the screen is coming in or open end when it goes out; those added
    /// before (in Awake or Start) last until it is destroyed.
    /// </summary>
    protected List<RouterSubscription> m_eventSubscriptions = new List<RouterSubscription>();

    private Canvas[] m_canvases = new Canvas[0];
    private bool m_isStarted;
    private bool m_isOpen;
    private bool m_isShown;
    private bool m_hasTransitionPending;
    private bool m_isImmediate;
    private int m_visitSubscriptionStart;

    public BackActionType BackAction
    {
        get { return m_backAction.Value; }
        set { m_backAction.Value = value; }
    }

    public OverlayNamesClass[] Overlays
    {
        get { return m_overlays; }
    }

    public Canvas[] Canvases
    {
        get { return m_canvases; }
    }

    public bool IgnoreRaycastBack
    {
        get { return m_ignoreRaycastBack; }
    }

    public bool DisableGameRendering
    {
        get { return m_disableGameRendering; }
    }

    public bool DisableCameraTouch
    {
        get { return m_disableCameraTouch; }
    }

    /// <summary>
    /// True from Open until Close, whether or not the transition has finished.
    /// </summary>
    public bool IsOpen
    {
        get { return m_isOpen; }
    }

    public bool IsPopup { get; set; }
    public bool IsOverlay { get; set; }
    public ScreenNames ScreenName { get; set; }
    public PopupNames PopupName { get; set; }

    /// <summary>
    /// The screen to go back to; SourceObj is the screen itself when it has no name.
    /// </summary>
    public ScreenNames Source { get; set; }
    public ZalnoviaScreenBase SourceObj { get; set; }

    public int DefaultSorting { get; set; }
    public bool HasCollided { get; set; }

    protected virtual void Awake()
    {
        m_canvases = GetComponentsInChildren<Canvas>(true);
    }

    protected virtual void Start()
    {
        m_isStarted = true;
    }

    protected virtual void OnDestroy()
    {
        DisposeSubscriptions(0);
    }

    #region Open and close

    public void Open()
    {
        Show(false);
    }

    public void OpenImmediate()
    {
        Show(true);
    }

    public void Close()
    {
        Hide(false);
    }

    public void CloseImmediate()
    {
        Hide(true);
    }

    private void Show(bool immediate)
    {
        if (m_isOpen)
        {
            return;
        }
        m_isOpen = true;
        m_isImmediate = immediate;
        SetCanvasesEnabled(true);
        SetAnimatorTrigger(k_transitionIn, k_transitionOut);

        if (IsPopup == false && IsOverlay == false)
        {
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.ScreenOpened, this);
        }
        ScheduleTransition();
    }

    private void Hide(bool immediate)
    {
        if (m_isOpen == false)
        {
            // A prewarmed screen is created closed: only its canvases are hidden.
            if (immediate && m_isShown == false)
            {
                SetCanvasesEnabled(false);
            }
            return;
        }
        m_isOpen = false;
        m_isImmediate = immediate;
        SetAnimatorTrigger(k_transitionOut, k_transitionIn);

        if (m_isShown == false)
        {
            // Closed before it began to come in: nothing to transition out of.
            CancelInvoke(nameof(ProgressTransition));
            m_hasTransitionPending = false;
            SetCanvasesEnabled(false);
            return;
        }
        ScheduleTransition();
    }

    private void ScheduleTransition()
    {
        CancelInvoke(nameof(ProgressTransition));
        if (m_isImmediate)
        {
            ProgressTransition();
        }
        else
        {
            Invoke(nameof(ProgressTransition), 0f);
        }
    }

    /// <summary>
    /// One step of the transition a frame (both at once when immediate); a screen opened as it is
    /// made comes in before its Start.
    /// </summary>
    private void ProgressTransition()
    {
        if (m_isOpen != m_isShown)
        {
            m_isShown = m_isOpen;
            if (m_isShown)
            {
                BeginTransitionIn();
            }
            else
            {
                BeginTransitionOut();
            }
            m_hasTransitionPending = true;

            if (m_isImmediate == false)
            {
                Invoke(nameof(ProgressTransition), 0f);
                return;
            }
        }

        if (m_hasTransitionPending)
        {
            m_hasTransitionPending = false;
            if (m_isShown)
            {
                OnHasTransitionedIn();
                RouteScreenEvent(ZalnoviaUIEventCode.OnHasTransitionedIn);
            }
            else
            {
                OnHasTransitionedOut();
                SetCanvasesEnabled(false);
            }
        }
    }

    private void BeginTransitionIn()
    {
        m_visitSubscriptionStart = m_eventSubscriptions.Count;

        // The screen's overlays come first, so what the screen itself opens or closes as it comes
        // in has the last word.
        if (IsPopup == false && IsOverlay == false)
        {
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.CloseUnusedOverlays, (object)m_overlays);
        }
        foreach (OverlayNamesClass overlay in m_overlays)
        {
            if (overlay.Value != OverlayNames.None)
            {
                EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenOverlay, overlay.Value);
            }
        }

        OnWillTransitionIn();
        RouteScreenEvent(ZalnoviaUIEventCode.OnWillTransitionIn);
    }

    private void BeginTransitionOut()
    {
        OnWillTransitionOut();
        DisposeSubscriptions(m_visitSubscriptionStart);
    }

    private void RouteScreenEvent(ZalnoviaUIEventCode code)
    {
        if (IsPopup == false && IsOverlay == false)
        {
            EventRouter.Global.RouteEvent(code, this);
        }
    }

    private void DisposeSubscriptions(int start)
    {
        for (int i = m_eventSubscriptions.Count - 1; i >= start; --i)
        {
            m_eventSubscriptions[i].Dispose();
            m_eventSubscriptions.RemoveAt(i);
        }
    }

    private void SetCanvasesEnabled(bool enabled)
    {
        foreach (Canvas canvas in m_canvases)
        {
            if (canvas != null)
            {
                canvas.enabled = enabled;
            }
        }
    }

    private void SetAnimatorTrigger(string trigger, string resetTrigger)
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            animator.ResetTrigger(resetTrigger);
            animator.SetTrigger(trigger);
        }
    }

    #endregion

    #region Overridables

    /// <summary>
    /// Hands the screen its data; called before it opens and on RefreshContent events.
    /// </summary>
    public virtual void RefreshContent(object payload)
    {
    }

    public virtual void OnWillTransitionIn()
    {
    }

    public virtual void OnHasTransitionedIn()
    {
    }

    public virtual void OnWillTransitionOut()
    {
    }

    public virtual void OnHasTransitionedOut()
    {
    }

    /// <summary>
    /// Back on a popup closes it; back on a screen goes to the screen it came from. The screen
    /// goes back later in the frame, and only if still open: when the Back event is what called
    /// this, the manager has already taken the screen back.
    /// </summary>
    public virtual void OnBackButton()
    {
        if (BackAction == BackActionType.None)
        {
            return;
        }
        if (IsPopup)
        {
            Close();
        }
        else if (IsOverlay == false)
        {
            Invoke(nameof(GoBack), 0f);
        }
    }

    /// <summary>
    /// A cancel button of the screen (ButtonActionType.Cancel) closes it.
    /// </summary>
    public virtual void Cancel(GameObject source)
    {
        Close();
    }

    #endregion

    private void GoBack()
    {
        if (m_isOpen == false)
        {
            return;
        }
        if (Source != ScreenNames.None)
        {
            EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, new EventPayloadGoToScreen(Source, null, false));
        }
        else if (SourceObj != null)
        {
            SourceObj.Open();
        }
    }

    protected void GoToScreen(ScreenNames screen, ZalnoviaScreenData data = null)
    {
        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, new EventPayloadGoToScreen(screen, data));
    }

    protected void SubscribeToEvent(Action handler, Enum code)
    {
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(handler, code));
    }

    protected void SubscribeToEvent(Action<Enum, object> handler, Enum code)
    {
        m_eventSubscriptions.Add(EventRouter.Global.Subscribe(handler, code));
    }

    #region Sorting

    public int GetLowestSortingOrder()
    {
        int lowest = int.MaxValue;
        foreach (Canvas canvas in m_canvases)
        {
            lowest = Mathf.Min(lowest, canvas.sortingOrder);
        }
        return m_canvases.Length > 0 ? lowest : 0;
    }

    public int GetHighestSortingOrder()
    {
        int highest = int.MinValue;
        foreach (Canvas canvas in m_canvases)
        {
            highest = Mathf.Max(highest, canvas.sortingOrder);
        }
        return m_canvases.Length > 0 ? highest : 0;
    }

    /// <summary>
    /// Moves the canvases so the lowest is at the given order, keeping their order among themselves.
    /// </summary>
    public void SetSortingOver(int sortingOrder)
    {
        int shift = sortingOrder - GetLowestSortingOrder();
        foreach (Canvas canvas in m_canvases)
        {
            canvas.sortingOrder += shift;
        }
    }

    #endregion
}
