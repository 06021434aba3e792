/*
 * Dims the screen around one tagged UI element during the first-time flow, leaving a padded window
 * over it. Setup runs from ChangeTarget, from SetCustomTag, or a frame after the canvas hierarchy
 * changes. It routes a FindUITag event carrying the search string and this object, and
 * OnFoundTarget is where a found element is handed in, checked against any current one and fitted
 * with MoveTo. Update re-follows a moving target when asked and steps UpdateFade, which blends the
 * images between transparent and m_color over unscaled time; a running fade-out always completes
 * before a pending fade-in is drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class FTUEInputBlocker : UIBehaviour, ITagSearcher
{
    [SerializeField]
    UITagNamesClass m_targetTagName = new UITagNamesClass(UITagNames.None);
    [SerializeField]
    string m_customTag = default;
    [SerializeField]
    Color m_color = new Color(0, 0, 0, 0.5f);
    [SerializeField, Tooltip("Enable this option to track a UI element that is changing position (for example, due to an animation or scroller). NOTE: On frame update is more expensive, so leave it disabled for UI with a fixed position.")]
    bool m_onFrameUpdate = default;
    [SerializeField]
    Vector2 m_padding = new Vector2(20.0f, 20.0f);
    [SerializeField, Range(0.0f, 100.0f)]
    float m_inputBlockerPadding = 35.0f;
    [HideInInspector, SerializeField]
    InvisibleHitZone[] m_hitZones = default;
    [SerializeField]
    CurveUtils.CurveType m_fadeCurveType = CurveUtils.CurveType.kSineInOut;
    [SerializeField, Range(0.01f, 5.0f)]
    float m_fadeInDuration = 0.33f;
    [SerializeField, Range(0.01f, 5.0f)]
    float m_fadeOutDuration = 0.25f;
    [SerializeField]
    ZalnoviaImage[] m_images = new ZalnoviaImage[5];
    [SerializeField]
    GameObject m_wholeScreenBlocker = default;

    public UITagNames Tag { get { return m_targetTagName.Value; } }
    public string CustomTag { get { return m_customTag; } }

    public CurveUtils.CurveType FadeCurve { get { return m_fadeCurveType; } }

    /// <summary>
    /// False until Setup finds the canvas enabled, then mirrors canvas.enabled on each hierarchy
    /// change.
    /// </summary>
    bool m_state;

    bool m_hasTarget;
    bool m_hasRect;
    bool m_isFadingIn;
    bool m_isFadingOut;
    /// <summary>
    /// Shared start time for both fades; a finished fade-out resets it so a queued fade-in starts
    /// from zero.
    /// </summary>
    float m_fadeStart;

    RectTransform m_rect;
    RectTransform m_target;
    IEnumerator m_coroutine;
    Canvas m_canvas;

    /// <summary>
    /// Inspector alpha, kept so ShouldDarken can restore it after zeroing m_color.a.
    /// </summary>
    float m_alpha;
    ZalnoviaImage m_bgImage;
    /// <summary>
    /// Background image last shown by fade-in, kept so fade-out dims and hides that same one even
    /// after m_bgImage is replaced.
    /// </summary>
    ZalnoviaImage m_bgImageFadeOut;
    /// <summary>
    /// Every background image registered by InitBgImage, switched off as a group when another
    /// target's image shows or no tag is set.
    /// </summary>
    List<GameObject> gameObjectsToSwitchOff = new List<GameObject>();
    bool m_initialisedBgImage;


    /// <summary>
    /// Images start at the target colour with zero alpha, so nothing shows until a fade-in raises
    /// it.
    /// </summary>
    protected override void Awake()
    {
        m_alpha = m_color.a;
        Color invisbleColor = new Color(m_color.r, m_color.g, m_color.b, 0);
        foreach(ZalnoviaImage image in m_images)
        {
            image.color = invisbleColor;
        }
    }

    /// <summary>
    /// Before the first successful Setup this enables the component and restarts the delayed setup;
    /// afterwards it follows the canvas being enabled or disabled, fading out when it turns off.
    /// </summary>
    protected override void OnCanvasHierarchyChanged()
    {
        if (!m_state)
        {
            enabled = true;

            if (m_coroutine != null)
            {
                StopCoroutine(m_coroutine);
            }

            if (gameObject.activeInHierarchy)
            {
                // Started only while active, since a coroutine cannot run on an inactive object;
                // stopping first means only the newest wait reaches Setup.
                m_coroutine = SetupNextFrame();
                StartCoroutine(m_coroutine);
            }
        }
        else if (m_canvas != null)
        {
            m_state = m_canvas.enabled;

            if (enabled != m_state)
            {
                enabled = m_state;
            }
        }

        if (!m_state)
        {
            // A fade-out starts only if something was highlighted, but the target reference is
            // dropped either way.
            if (m_hasTarget == true)
            {
                m_isFadingOut = true;
                m_fadeStart = Time.unscaledTime;
                UpdateFade();
            }

            m_target = null;
        }

        base.OnCanvasHierarchyChanged();
    }

    /// <summary>
    /// Setup runs straight away here, without the frame delay used after hierarchy changes.
    /// </summary>
    public void ChangeTarget(UITagNamesClass tag, string customTagName)
    {
        m_targetTagName = tag;
        m_customTag = customTagName;
        Setup();
    }

    public void ShouldDarken(bool shouldDarken)
    {
        // Only alpha changes and it is read on the next fade step, so images already faded in keep
        // their alpha until another fade runs.
        m_color.a = (shouldDarken == true ? m_alpha : 0.0f);
    }

    void Update()
    {
        if (m_onFrameUpdate == true)
        {
            if (m_isFadingOut == false)
            {
                if (m_hasTarget == true)
                {
                    // A destroyed target compares equal to null in Unity, which ends tracking
                    // here.
                    if (m_target == null)
                    {
                        m_hasTarget = false;
                    }
                    else if (m_target.hasChanged == true)
                    {
                        // Resetting the flag means MoveTo runs again only after the target moves
                        // again.
                        m_target.hasChanged = false;
                        MoveTo(m_target);
                    }
                }
            }
        }

        UpdateFade();
    }

    /// <summary>
    /// When a target is already held, ResolveTagConflict may keep it and ignore this one; otherwise
    /// the argument is stored, and null clears it.
    /// </summary>
    public void OnFoundTarget(RectTransform target, string tag)
    {
        if (m_hasTarget == true)
        {
            // Resolve tag conflict
            if (ResolveTagConflict(target) == true)
            {
                return;
            }
        }

        m_target = target;
        m_hasTarget = (target != null);

        if (m_hasTarget == true)
        {
            // MoveTo needs m_rect, so it is cached here or in CoverScreen before any move.
            if (m_hasRect == false)
            {
                m_rect = GetComponent<RectTransform>();
                m_hasRect = true;
            }

            // During a fade-out the move is left to UpdateFade, which applies it when the fade
            // ends.
            if (m_isFadingOut == false)
            {
                MoveTo(target);
            }
        }
    }
    public void SetCustomTag(string tag)
    {
        BlockWholeScreen(false);
        m_targetTagName = new UITagNamesClass(UITagNames.Custom);
        m_customTag = tag;
        Setup();
    }

    /// <summary>
    /// Darkens with no target: clears tag and target, begins a fade-in and hides every background
    /// image.
    /// </summary>
    public void CoverScreen()
    {
        BlockWholeScreen(false);
        m_targetTagName = new UITagNamesClass(UITagNames.None);
        m_customTag = string.Empty;
        m_hasTarget = false;
        m_target = null;

        m_isFadingIn = true;
        m_fadeStart = Time.unscaledTime;
        UpdateFade();
        DeactivateAllBgGameObjects();
        if (m_hasRect == false)
        {
            m_rect = GetComponent<RectTransform>();
            m_hasRect = true;
        }
        // Centred anchors with zero offsets shrink this rect to a zero-size point at the parent's
        // centre, so no window is left over any element.
        m_rect.anchorMin = Vector2.one * 0.5f;
        m_rect.anchorMax = Vector2.one * 0.5f;
        m_rect.offsetMin = Vector2.zero;
        m_rect.offsetMax = Vector2.zero;

    }

    void Setup()
    {
        // Looked up once, preferring the canvas the first image renders on, then the nearest
        // parent canvas.
        if (m_canvas == null)
        {
            if (m_images != null && m_images.Length > 0 && m_images[0] != null && m_images[0].canvas != null)
            {
                m_canvas = m_images[0].canvas;
            }
            else
            {
                m_canvas = GetComponentInParent<Canvas>();
            }
        }

        if (m_canvas != null)
        {
            if (m_canvas.enabled == true)
            {
                m_state = true;
                {
                    if (m_targetTagName.Value != UITagNames.None)
                    {
                        // A Custom tag with an empty name is skipped, so no search is sent.
                        if (m_targetTagName.Value != UITagNames.Custom || string.IsNullOrEmpty(m_customTag) == false)
                        {
                            FindTarget();

                            // Checked straight after the FindUITag event is routed, so a target
                            // handed to OnFoundTarget during that call is already in place.
                            if (m_target == null)
                            {
                                Debug.LogError("Unable to find target with UITag: " + m_customTag + ", " + m_targetTagName.Value);
                            }
                            else
                            {
                                InitBgImage();
                                m_isFadingIn = true;
                            }
                        }
                    }
                }

                if (m_targetTagName.Value == UITagNames.None)
                {
                    DeactivateAllBgGameObjects();
                }
            }
        }
    }

    void UpdateFade()
    {
        // Fade-out takes priority over fade-in while both flags are set.
        if (m_isFadingOut == true)
        {
            // Elapsed unscaled time over the duration, clamped to 0..1, then shaped by the curve;
            // 0.125 s into the default 0.25 s fade-out gives the curve 0.5.
            float t = CurveUtils.ApplyCurve(m_fadeCurveType, Mathf.Clamp01((Time.unscaledTime - m_fadeStart) / m_fadeOutDuration));
            // Forces the fade to end at once without changing the images' colour.
            if (FTUEManager.KeepBlockerFadedIn)
                t = 1;
            else
            {
                Color color = new Color(m_color.r, m_color.g, m_color.b, m_color.a * (1.0f - t));

                for (int i = 0; i < m_images.Length; ++i)
                {
                    m_images[i].color = color;
                    if (m_bgImageFadeOut != null)
                        m_bgImageFadeOut.color = color;
                }
            }

            // Resetting m_fadeStart starts a queued fade-in's clock now; MoveTo then applies a
            // target that arrived while fading out.
            if (t >= 1.0f)
            {
                m_isFadingOut = false;
                m_fadeStart = Time.unscaledTime;

                if (m_hasTarget && m_target != null)
                {
                    MoveTo(m_target);
                }
                ClearBgImage();
            }

            // Keeps background objects whose parent name matches the current image's parent and
            // switches off the rest.
            if (m_bgImage != null)
                DeactivateUnusedGameObjects(m_bgImage.transform.parent.name);
        }
        else if (m_isFadingIn == true)
        {
            float t = CurveUtils.ApplyCurve(m_fadeCurveType, Mathf.Clamp01((Time.unscaledTime - m_fadeStart) / m_fadeInDuration));
            if (FTUEManager.KeepBlockerFadedIn)
                t = 1;
            
            // Alpha rises from zero to m_color.a; with the default 0.5 alpha and t at 0.5 it is
            // 0.25.
            Color color = new Color(m_color.r, m_color.g, m_color.b, m_color.a * t);

            for (int i = 0; i < m_images.Length; ++i)
            {
                m_images[i].color = color;
                if (m_bgImage != null)
                {
                    m_bgImage.color = color;
                    m_bgImage.gameObject.SetActive(true);
                    // Remembered so the next fade-out dims and hides this image.
                    m_bgImageFadeOut = m_bgImage;
                }
            }
      
            if (t >= 1.0f)
            {
                m_isFadingIn = false;
            }

            if (m_bgImage != null)
                DeactivateUnusedGameObjects(m_bgImage.transform.parent.name);
        }
    }

    void DeactivateUnusedGameObjects(string parentName)
    {
        foreach (GameObject objectsToOff in gameObjectsToSwitchOff)
        {
            // Matching is by name, so objects under any parent with this name stay active.
            if (objectsToOff.transform.parent.name == parentName)
                continue;
            objectsToOff.SetActive(false);
        }
    }
    void DeactivateAllBgGameObjects()
    {
        foreach (GameObject objectsToOff in gameObjectsToSwitchOff)
        {
            
            objectsToOff.SetActive(false);
        }
    }
    /// <summary>
    /// The target's first child is used as its background image and registered for switching off; a
    /// target with no children leaves m_bgImage unchanged.
    /// </summary>
    void InitBgImage()
    {
        if (m_target == null)
            return;
        if (((RectTransform)m_target).childCount > 0)
        {
            m_bgImage = ((RectTransform)m_target).GetChild(0).gameObject.GetComponent<ZalnoviaImage>();
            gameObjectsToSwitchOff.Add(m_bgImage.gameObject);
        }

    }

    void ClearBgImage()
    {
        // The background image stays visible while KeepBlockerFadedIn is set, but the whole-screen
        // blocker is turned off in every case.
        if (m_bgImageFadeOut != null && !FTUEManager.KeepBlockerFadedIn)
            m_bgImageFadeOut.gameObject.SetActive(false);

        BlockWholeScreen(false);
    }

    /// <summary>
    /// Searches by m_customTag for Custom tags and by the enum name otherwise. The fade-in starts
    /// before the event is sent, and m_hasTarget is cleared so OnFoundTarget takes the first match
    /// without a conflict check.
    /// </summary>
    void FindTarget()
    {
        string t;

        if (m_targetTagName.Value == UITagNames.Custom)
        {
            t = m_customTag;
        }
        else
        {
            t = m_targetTagName.Value.ToString();
        }

        m_hasTarget = false;
        m_isFadingIn = true;
        m_fadeStart = Time.unscaledTime;
        UpdateFade();

        EventRouter.Global.RouteEvent(ZalnoviaUIEventCode.FindUITag, new object[] { t, this });
    }

    /// <summary>
    /// Corners 0 and 2 are bottom-left and top-right; divided by the screen size they become
    /// anchors, so (480,270) and (960,540) on 1920x1080 give (0.25,0.25) to (0.5,0.5) before
    /// padding. Corners come from m_target, not the argument.
    /// </summary>
    void MoveTo(RectTransform target)
    {

        m_rect.pivot = new Vector2(0.5f, 0.5f);

        Vector3[] corners = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
        m_target.GetWorldCorners(corners);

        // Without a UI camera the world corners are used directly as pixel positions.
        if (UICameraController.Camera != null)
        {
            corners[0] = UICameraController.Camera.WorldToScreenPoint(corners[0]);
            corners[1] = UICameraController.Camera.WorldToScreenPoint(corners[1]);
            corners[2] = UICameraController.Camera.WorldToScreenPoint(corners[2]);
            corners[3] = UICameraController.Camera.WorldToScreenPoint(corners[3]);
        }

        // Anchors are screen fractions, so the window lines up with the target only when the
        // parent rect spans the screen.
        m_rect.anchorMin = new Vector2(corners[0].x / Screen.width, corners[0].y / Screen.height);
        m_rect.anchorMax = new Vector2(corners[2].x / Screen.width, corners[2].y / Screen.height);
        m_rect.offsetMin = -m_padding;
        m_rect.offsetMax = m_padding;
    }

    /// <summary>
    /// Returns true to keep the current target. A null candidate is always rejected; if both
    /// targets sit in screens, the new one loses only when its screen is closed and the current
    /// one's is open; otherwise a closed screen for the new target or an open one for the current
    /// target keeps the current one.
    /// </summary>
    bool ResolveTagConflict(RectTransform target)
    {
        if (target == null)
        {
            return true;
        }

        ZalnoviaScreenBase screen0 = m_target.GetComponentInParent<ZalnoviaScreenBase>();
        ZalnoviaScreenBase screen1 = target.GetComponentInParent<ZalnoviaScreenBase>();

        if (screen0 != null && screen1 != null)
        {
            if (screen0.IsOpen == true && screen1.IsOpen == false)
            {
                return true;
            }
        }
        else
        {
            if (screen1 != null && screen1.IsOpen == false)
            {
                return true;
            }
            else if (screen0 != null)
            {
                if (screen0.IsOpen == true)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Waits while screens load, capped at 100 frames so Setup still runs if the flag never clears,
    /// then waits for the end of the frame.
    /// </summary>
    IEnumerator SetupNextFrame()
    {
        int count = 0;

        while (GestureController.WaitingForScreens == true && count < 100)
        {
            count++;
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        Setup();
    }

    public void DeactivateBgImage()
    {
        ClearBgImage();
    }

    /// <summary>
    /// Defaults to true, so a call with no argument turns the whole-screen blocker on.
    /// </summary>
    public void BlockWholeScreen(bool shouldBlock = true)
    {
        m_wholeScreenBlocker.SetActive(shouldBlock);
    }
}
