/*
 * Turns pointer presses and mapped keys into UI actions: GoToScreen and OpenPopup events go out
 * through the global EventRouter, and other action types go to a parent ScreenEventCollector as
 * start, action, pressure and end calls. Pointer callbacks and UpdateInput all feed SetPressed,
 * which plays sounds and fires the start and first action. While the button is held, Update
 * repeats the action every cooldown period through CheckNextTrigger, for the types
 * ActionHasCooldown lists. Each frame Update also fills the cooldown gauge, samples touch pressure
 * and calls UpdateState, which sends an animator trigger through ZalnoviaAnimatedUI when the
 * visual state changes. Awake must run first, because it caches the component references and flags
 * that Update reads.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

[RequireComponent (typeof(RectTransform))]
[RequireComponent(typeof(UISleepMonoUpdate))]
public class ZalnoviaRapidActionButton : ZalnoviaEventTrigger, ICloneAndDeprecate
{
    /// <summary>
    /// None is only the starting value of m_currentState, and UpdateState never picks it, so the
    /// first UpdateState that runs always sees a change and sends a trigger.
    /// </summary>
    public enum RapidActionButtonState
    {
        None = -1,
        Normal = 0,
        Pressed = 1,
        Disabled = 2,
        Cooldown = 3,
    }

    #region Animator Triggers and Parameters
    
    /// <summary>
    /// These trigger names are set through ZalnoviaAnimatedUI, so they must match the triggers in
    /// whichever animator controller is in use.
    /// </summary>
    private const string k_normalTrigger = "Normal";
    private const string k_disabledTrigger = "Disabled";
    private const string k_pressedTrigger = "Pressed";
    private const string k_cooldownTrigger = "Cooldown";
    private const string k_clickTrigger = "OnClick";
    private const string k_disabledClickTrigger = "OnDisabledClick";
    /// <summary>
    /// UpdatePressure writes this float as the pressure mapped into 0..1 between m_minPressure and
    /// m_maxPressure.
    /// </summary>
    private const string k_pressureParameter = "Pressure";

    #endregion

    #region Inspector Variables

    [HideInInspector]
    [SerializeField]
    private bool m_interactable = true;

    [HideInInspector]
    [SerializeField]
    private RapidActionTypeClass m_actionType = new RapidActionTypeClass();

    /// <summary>
    /// The period is measured in game time (Time.time). Update repeats the action only when this is
    /// above zero, but a press still fires once through SetPressed.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    [Tooltip("If this is set to a value above zero then the action will tigger every N seconds so long as the button is held down.")]
    private float m_cooldownTime = 0.5f;

    /// <summary>
    /// Without this flag, UpdateState never picks Cooldown, and the button shows Pressed or Normal
    /// while it cools down.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    [Tooltip("If this flag is set then the animator will get a \"Cooldown\" trigger.")]
    private bool m_useCooldownState;

    /// <summary>
    /// The gauge is driven only when this flag is set and an Image is assigned.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private bool m_useCooldownGauge;

    [SerializeField]
    [HideInInspector]
    private Image m_cooldownGauge;

    [SerializeField]
    [HideInInspector]
    private ButtonAnimationNamesClass m_animationType = new ButtonAnimationNamesClass(ButtonAnimationNames.Default);

    [SerializeField]
    [HideInInspector]
    private ScreenEventCollector m_parentScreen;

    [SerializeField]
    [HideInInspector]
    private RuntimeAnimatorController m_customController;
    
    [HideInInspector]
    [SerializeField]
    private SoundClipNamesClass m_buttonDownSound = new SoundClipNamesClass(SoundClipNames.None);

    [HideInInspector]
    [SerializeField]
    private SoundClipNamesClass m_buttonUpSound = new SoundClipNamesClass(SoundClipNames.None);

    [HideInInspector]
    [SerializeField]
    private SoundClipNamesClass m_triggerSound = new SoundClipNamesClass(SoundClipNames.None);

    [SerializeField]
    [HideInInspector]
    private SoundClipNamesClass m_disabledSound = new SoundClipNamesClass(SoundClipNames.None);
    
    [SerializeField]
    [HideInInspector]
    private string m_customActionString = "custom1";

    [HideInInspector]
    [SerializeField]
    private bool m_isPressureSensitive;

    [HideInInspector]
    [SerializeField]
    private bool m_useBlendTree = true;
    
    /// <summary>
    /// Lower bound of raw touch pressure: with min 0 and max 2, a pressure of 1 gives 0.5 for the
    /// animator parameter.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 5.0f)]
    [HideInInspector]
    private float m_minPressure;

    [SerializeField]
    [Range(0.0f, 5.0f)]
    [HideInInspector]
    private float m_maxPressure = 2.0f;

    /// <summary>
    /// Minimum spacing, in unscaled seconds, between two pressure samples.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    [Range(0.016f, 0.25f)]
    private float m_sampleTime = 0.016f;

    /// <summary>
    /// Holding any one of these keys counts as a press; UpdateInput scans the whole array every
    /// frame.
    /// </summary>
    [SerializeField]
    private KeyCode[] m_keyMappings;
    
    [SerializeField]
    [HideInInspector]
    private ScreenNamesClass m_targetScreen = new ScreenNamesClass();

    [SerializeField]
    [HideInInspector]
    private PopupNamesClass m_targetPopup = new PopupNamesClass();

    #endregion Inspector Variables

    #region Private Variables

    private CanvasGroup m_canvasGroup;
    /// <summary>
    /// True while Time.time is at or before m_nextTrigger. Update recomputes it only for action
    /// types that have a cooldown.
    /// </summary>
    private bool m_isCoolingDown;
    /// <summary>
    /// Changed only through SetPressed, for both pointer and key presses.
    /// </summary>
    private bool m_isPressed;
    private bool m_hasAnim;
    private bool m_hasGauge;
    /// <summary>
    /// Game time after which CheckNextTrigger may fire again. It starts at 0, so the first press
    /// fires at once.
    /// </summary>
    private float m_nextTrigger;
    private float m_nextPressureUpdate;
    /// <summary>
    /// Unscaled time of the last OnEnable, used by OnStateChange.
    /// </summary>
    private float m_enableTime;
    private RapidActionButtonState m_currentState = RapidActionButtonState.None;
    /// <summary>
    /// Unscaled time before which UpdateState changes nothing. SetPressed moves it 0.25 s ahead
    /// after routing a navigation event.
    /// </summary>
    private float m_noStateChangeUntil;
    /// <summary>
    /// Cached from m_parentScreen in Awake and OnTransformParentChanged.
    /// </summary>
    private bool m_hasParentScreen;
    /// <summary>
    /// True while a mapped key is held. It stops Update from releasing the press just because the
    /// mouse button is up.
    /// </summary>
    private bool m_isKeyPressed;
    private RectTransform m_rectTransform;
    private ZalnoviaAnimatedUI m_animManager;
    
    #endregion

    #region Inspector Helper
    [HideInInspector]
    [SerializeField]
    private bool m_justAdded = true;
    public bool WasJustAdded { get { return m_justAdded; } set { m_justAdded = value; } }
    #endregion Inspector Helper

    /// <summary>
    /// Looked up on first access and cached. If the object has no CanvasGroup, it stays null and
    /// the lookup repeats on every access.
    /// </summary>
    public CanvasGroup CanvasGroup
    {
        get
        {
            if( m_canvasGroup == null )
            {
                m_canvasGroup = GetComponent<CanvasGroup>();
            }
            return m_canvasGroup;
        }
    }
    public bool Interactable { get { return m_interactable; } set { m_interactable = value; } }
    public RapidActionType ActionType { get { return m_actionType.Value; } set { m_actionType.Value = value; } }
    public bool HasParentScreen { get { return m_parentScreen != null; } }
    public ButtonAnimationNames ButtonAnimationType { get { return m_animationType.Value; } set { m_animationType.Value = value; } }
    public float CooldownTime { get { return m_cooldownTime; } set { m_cooldownTime = value; } }
    public bool UseCooldownGauge { get { return m_useCooldownGauge; } }
    public string CustomAction { get { return m_customActionString; } set { m_customActionString = value; } }
    /// <summary>
    /// The setter refreshes m_hasGauge, so Update uses the new gauge on the next frame.
    /// </summary>
    public Image CooldownGauge
    {
        get
        {
            return m_cooldownGauge;
        }
        set
        {
            m_cooldownGauge = value;
            m_hasGauge = m_cooldownGauge != null;
        }
    }

    /// <summary>
    /// Caches the components and flags that Update reads each frame. Default clears the Animator
    /// controller, Custom installs m_customController, and other animation types leave the Animator
    /// as it is.
    /// </summary>
    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
        m_hasParentScreen = m_parentScreen != null;
        m_animManager = GetComponent<ZalnoviaAnimatedUI>();
        m_hasAnim = m_animManager != null;
        m_hasGauge = m_cooldownGauge != null;
        if (m_hasAnim)
        {
            switch (m_animationType.Value)
            {
                case ButtonAnimationNames.Default:
                    // A null controller leaves the Animator to ZalnoviaAnimatedUI for the default
                    // animation set.
                    GetComponent<Animator>().runtimeAnimatorController = null;
                    break;
                case ButtonAnimationNames.Custom:
                    GetComponent<Animator>().runtimeAnimatorController = m_customController;
                    break;
                default:
                    break;
            }
        }
        // RequireComponent guarantees that a UISleepMonoUpdate exists to receive this script as
        // its target.
        GetComponent<UISleepMonoUpdate>().TargetScript = this;
    }

    private void OnEnable()
    {
        // Unscaled time is used, so a press within 0.25 s of enabling makes OnStateChange
        // fast-forward to the pressed look instead of animating to it.
        m_enableTime = Time.unscaledTime;
    }

    private void Update()
    {
        // Outside play mode, Update does nothing.
        if (Application.isPlaying)
        {
            if (ActionHasCooldown())
            {
                // Example: a trigger at 10.0 s with a 0.5 s cooldown sets m_nextTrigger to 10.5,
                // so the button counts as cooling down up to and including 10.5.
                m_isCoolingDown = Time.time <= m_nextTrigger;

                // For a held press, CheckNextTrigger fires only once Time.time is past
                // m_nextTrigger. With a 0.5 s cooldown, a hold from 10.0 fires again on the first
                // frame after 10.5.
                if (m_hasParentScreen &&m_isPressed && (m_cooldownTime > 0.0f))
                {
                    CheckNextTrigger();
                }

                if (m_hasGauge && m_useCooldownGauge)
                {
                    if (m_isCoolingDown)
                    {
                        // The fill falls from 1 to 0 over the cooldown: with 0.2 s left of 0.5 s,
                        // the fill is 0.4.
                        m_cooldownGauge.fillAmount = Mathf.Clamp01((m_nextTrigger - Time.time) / m_cooldownTime);
                        if (!m_cooldownGauge.enabled)
                        {
                            m_cooldownGauge.enabled = true;
                        }
                    }
                    else if (m_cooldownGauge.enabled)
                    {
                        m_cooldownGauge.enabled = false;
                    }
                }
            }

            // Drops a pointer press once the left mouse button is up, which covers releases that
            // never reach OnPointerUp. Key holds are left alone because UpdateInput releases them.
            if( m_isPressed && !m_isKeyPressed
                && !Input.GetMouseButton( 0 ) )
            {
                SetPressed( false );
            }

            if (m_isPressed || m_isKeyPressed)
            {
                if (m_isPressureSensitive)
                {
                    UpdatePressure();
                }
            }
            // UpdateInput runs before UpdateState, so a key press made this frame shows in the
            // state chosen this same frame.
            UpdateInput();
            UpdateState();
        }
    }

    /// <summary>
    /// m_parentScreen is cleared first because FindParentScreen searches only when it is null. The
    /// flag is then refreshed, since FindParentScreen does not set it.
    /// </summary>
    private void OnTransformParentChanged()
    {
        if (ActionRequiresParentScreen())
        {
            m_parentScreen = null;
            FindParentScreen();
            m_hasParentScreen = m_parentScreen != null;
        }
    }
    
    #region Event Overrides
    /// <summary>
    /// A non-interactable button plays the disabled sound and trigger instead of pressing. An
    /// interactable one presses only if GestureController allows it, using the multitouch setting
    /// from m_advanced. The base handler runs in every case.
    /// </summary>
    public override void OnPointerDown(PointerEventData eventData)
    {
        if (m_interactable)
        {
            if (GestureController.CanPressButton(0f, m_advanced.m_allowMultitouch))
            {
                SetPressed(true);
            }
        }
        else
        {
            PlaySound(m_disabledSound.Value);
            if (m_hasAnim)
            {
                m_animManager.SetTrigger(k_disabledClickTrigger);
            }
        }
        base.OnPointerDown(eventData);
    }

    /// <summary>
    /// Leaving the button's rect releases it, so dragging off the button ends the action.
    /// </summary>
    public override void OnPointerExit(PointerEventData eventData)
    {
        SetPressed(false);
        base.OnPointerExit(eventData);
    }

    /// <summary>
    /// Sliding onto the button with the mouse button down presses it, if GestureController.CanDrag
    /// allows dragging.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData)
    {
        if( m_interactable && Input.GetMouseButton( 0 ) &&
            GestureController.CanDrag)
        {
            SetPressed( true );
        }
        base.OnPointerEnter(eventData);
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        SetPressed(false);
        base.OnPointerUp(eventData);
    }
    #endregion Event Overrides
    #region Update Helpers
    /// <summary>
    /// Turns mapped keys into synthetic pointer events at the button's position. A press counts
    /// only if the top raycast hit is this object or a direct child of it; otherwise the raycast is
    /// tried once more, offset by the rect's center. Releasing every key sends OnPointerUp.
    /// </summary>
    private void UpdateInput()
    {
        if (m_interactable)
        {
            var isPressed = false;
            for (int i = 0; i < m_keyMappings.Length; i++)
            {
                if (Input.GetKey( m_keyMappings[i] ))
                {
                    isPressed = true;
                    break;
                }
            }
            // Runs when the key state changes, and also while a key is held but the button is not
            // pressed, so a press cleared by OnPointerExit is tried again every frame.
            if (m_isKeyPressed != isPressed || (!m_isPressed && isPressed != false))
            {
                m_isKeyPressed = isPressed;
                // Without an EventSystem, the key flag still updates but no pointer event is sent.
                if (EventSystem.current != null)
                {
                    var ev = new PointerEventData(EventSystem.current);
                    ev.position = transform.position;
                    if (isPressed)
                    {
                        bool hasClicked = false;
                        List<RaycastResult> results = new List<RaycastResult>();
                        EventSystem.current.RaycastAll(ev, results);
                        if (results.Count > 0)
                        {
                            if (results[0].gameObject.transform == transform)
                            {
                                OnPointerDown(ev);
                                hasClicked = true;
                            }
                            else if (results[0].gameObject.transform.parent == transform)
                            {
                                OnPointerDown(ev);
                                hasClicked = true;
                            }
                        }
                        if (!hasClicked)
                        {
                            // The offset is the rect's local center. For a 100x40 rect with its
                            // pivot at the bottom-left, that adds (50, 20); for a centered pivot
                            // it adds zero.
                            ev.position = transform.position + new Vector3(m_rectTransform.rect.center.x, m_rectTransform.rect.center.y, 0f);
                            EventSystem.current.RaycastAll(ev, results);
                            if (results.Count > 0)
                            {
                                if (results[0].gameObject.transform == transform)
                                {
                                    OnPointerDown(ev);
                                }
                                else if (results[0].gameObject.transform.parent == transform)
                                {
                                    OnPointerDown(ev);
                                }
                            }
                        }
                    }
                    else
                    {
                        OnPointerUp(ev);
                    }
                }
            }
        }
        else
        {
            // When the button is not interactable, the key flag is cleared without sending a
            // pointer-up event.
            m_isKeyPressed = false;
        }
    }

    /// <summary>
    /// Precedence is Disabled, then Cooldown (only with m_useCooldownState), then Pressed, then
    /// Normal. A trigger is sent only when the state differs from m_currentState, and nothing
    /// changes until m_noStateChangeUntil has passed.
    /// </summary>
    private void UpdateState()
    {
        if (Time.unscaledTime > m_noStateChangeUntil)
        {
            RapidActionButtonState newState = RapidActionButtonState.None;
            if (!m_interactable)
            {
                newState = RapidActionButtonState.Disabled;
            }
            else if (m_isCoolingDown && m_useCooldownState)
            {
                newState = RapidActionButtonState.Cooldown;
            }
            else if (m_isPressed)
            {
                newState = RapidActionButtonState.Pressed;
            }
            else
            {
                newState = RapidActionButtonState.Normal;
            }

            if (newState != m_currentState)
            {
                OnStateChange(newState);
            }
        }
    }

    /// <summary>
    /// Samples at most once per m_sampleTime. Pressure defaults to 1 when the device lacks touch
    /// pressure or there are no touches; otherwise it is read from the touch nearest the button's
    /// position by squared distance.
    /// </summary>
    private void UpdatePressure()
    {
        if (Time.unscaledTime >= m_nextPressureUpdate)
        {
            m_nextPressureUpdate = Time.unscaledTime + m_sampleTime;
            float newPressure = 1.0f;
            if (Input.touchPressureSupported)
            {
                int count = Input.touchCount;
                int index = -1;
                float dist = float.MaxValue;

                for (int i = 0; i < count; i++)
                {
                    var touch = Input.GetTouch(i);
                    float currentDist = (touch.position - new Vector2(m_rectTransform.position.x, m_rectTransform.position.y)).sqrMagnitude;
                    if (currentDist < dist)
                    {
                        dist = currentDist;
                        index = i;
                    }
                }

                if (index >= 0)
                {
                    newPressure = Input.GetTouch(index).pressure;
                }
            }

            if (m_useBlendTree && m_hasAnim)
            {
                // Example: a pressure of 1.5 with min 0.5 and max 2.5 gives (1.5 - 0.5) / 2 = 0.5.
                // Values outside the range clamp to 0 or 1.
                m_animManager.SetFloat(k_pressureParameter, Mathf.Clamp01((newPressure - m_minPressure) / (m_maxPressure - m_minPressure)));
            }
            
            if (m_hasParentScreen)
            {
                // The parent screen receives the raw pressure, not the normalized value.
                m_parentScreen.RapidActionPressure(m_actionType.Value, newPressure, m_customActionString, gameObject);
            }
        }
    }

    /// <summary>
    /// Normal resets any pending Pressed trigger before setting Normal. m_currentState is updated
    /// even without an animator, so state tracking does not depend on one.
    /// </summary>
    protected virtual void OnStateChange(RapidActionButtonState state)
    {
        if (m_hasAnim)
        {
            switch (state)
            {
                case RapidActionButtonState.Normal:
                    m_animManager.ResetTrigger(k_pressedTrigger);
                    m_animManager.SetTrigger(k_normalTrigger);
                    break;
                case RapidActionButtonState.Pressed:
                    if (Time.unscaledTime - m_enableTime < 0.25f)
                    {
                        m_animManager.FastForward(k_pressedTrigger);
                    }
                    else
                    {
                        m_animManager.SetTrigger(k_pressedTrigger);
                    }
                    break;
                case RapidActionButtonState.Disabled:
                    m_animManager.SetTrigger(k_disabledTrigger);
                    break;
                case RapidActionButtonState.Cooldown:
                    m_animManager.SetTrigger(k_cooldownTrigger);
                    break;
                default:
                    break;
            }
        }
        m_currentState = state;
    }
    #endregion Update Helpers
    #region Action Helpers
    /// <summary>
    /// Fires only after m_nextTrigger has passed and then schedules the next firing. Both callers
    /// check m_hasParentScreen first, because m_parentScreen is used without a null check here.
    /// </summary>
    private void CheckNextTrigger()
    {
        if (Time.time > m_nextTrigger)
        {
            m_nextTrigger = Time.time + m_cooldownTime;
            PlaySound(m_triggerSound.Value);
            if (m_hasAnim)
            {
                m_animManager.SetTrigger(k_clickTrigger);
            }

            // The custom string is passed only for the Custom type; all other types get null.
            string custom = m_actionType.Value == RapidActionType.Custom ? m_customActionString : null;

            m_parentScreen.RapidAction(m_actionType.Value, custom, gameObject);
        }
    }

    /// <summary>
    /// SoundClipNames.None means no sound is played.
    /// </summary>
    private void PlaySound(SoundClipNames soundClipName)
    {
        if (soundClipName != SoundClipNames.None)
        {
            EventRouter.Global.RouteEvent(ZalnoviaAudioEventCode.PlayOneShotSound, soundClipName);
        }
    }

    /// <summary>
    /// On press, GoToScreen and OpenPopup route a global event and hold the state for 0.25 s. Other
    /// types fire only if RapidActionStart returns true: cooldown types fire through
    /// CheckNextTrigger, so a press inside the cooldown fires nothing now and lets Update repeat it
    /// later, while other types fire once immediately.
    /// </summary>
    private void SetPressed(bool isPressed)
    {
        // The pressed flag is set first, after noting its previous value, even when not
        // interactable, so Update can clear a stale press.
        bool wasPressed = m_isPressed;
        m_isPressed = isPressed;

        string custom = m_actionType.Value == RapidActionType.Custom ? m_customActionString : null;

        if (isPressed)
        {
            PlaySound(m_buttonDownSound.Value);
            switch (m_actionType.Value)
            {
                case RapidActionType.GoToScreen:
                    if (m_targetScreen.Value != ScreenNames.None)
                    {
                        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.GoToScreen, m_targetScreen.Value );
                        m_noStateChangeUntil = Time.unscaledTime + 0.25f;
                    }
                    break;
                case RapidActionType.OpenPopup:
                    if (m_targetPopup.Value != PopupNames.None)
                    {
                        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.OpenPopup, m_targetPopup.Value );
                        m_noStateChangeUntil = Time.unscaledTime + 0.25f;
                    }
                    break;
                default:
                    if (m_hasParentScreen &&m_parentScreen.RapidActionStart(m_actionType.Value, custom, gameObject))
                    {
                        if (ActionHasCooldown())
                        {
                            CheckNextTrigger();
                        }
                        else
                        {
                            if (m_hasAnim)
                            {
                                m_animManager.SetTrigger(k_clickTrigger);
                            }
                            
                            m_parentScreen.RapidAction(m_actionType.Value, custom, gameObject);
                        }
                    }
                    break;
            }
        }
        else if (m_interactable && wasPressed)
        {
            PlaySound(m_buttonUpSound.Value);
            if (m_hasParentScreen)
            {
                m_parentScreen.RapidActionEnd(m_actionType.Value, custom, gameObject);
            }
        }
    }
    #endregion Action Helpers
    #region Public Methods

    /// <summary>
    /// Searches only when no screen is assigned and the action needs one. GetComponentInParent also
    /// checks this object itself.
    /// </summary>
    public void FindParentScreen()
    {
        if (m_parentScreen == null)
        {
            if (ActionRequiresParentScreen())
            {
                m_parentScreen = GetComponentInParent<ScreenEventCollector>();
            }
        }
    }

    /// <summary>
    /// Every action type except None needs a parent screen.
    /// </summary>
    public virtual bool ActionRequiresParentScreen()
    {
        switch (m_actionType.Value)
        {
            case RapidActionType.None:
                return false;
            default:
                return true;
        }
    }
    
    /// <summary>
    /// Only Primary, Secondary, Jump and Custom repeat while held and use the cooldown; every other
    /// type fires once per press.
    /// </summary>
    public virtual bool ActionHasCooldown()
    {
        switch (m_actionType.Value)
        {
            case RapidActionType.Primary:
            case RapidActionType.Secondary:
            case RapidActionType.Jump:
            case RapidActionType.Custom:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Needs a CanvasGroup on the object for the alpha. The new interactable value shows the next
    /// time UpdateState runs.
    /// </summary>
    public void SetEnable(bool enable, float alpha = 1f)
    {
        m_interactable = enable;
        CanvasGroup.alpha = alpha;
    }

    /// <summary>
    /// Routes the given event name through the global EventRouter with no payload.
    /// </summary>
    public void SendEvent( string evt )
    {
        EventRouter.Global.RouteEvent(evt);
    }
    #endregion Public Methods
}
