/*
 * Wraps a Unity ScrollRect whose content is laid out by a layout group of equal-sized items, and
 * adds optional snapping, page indicators and jumps by index. SpawnItems fills the layout group
 * either from a template or from existing children, and it records how many items are valid.
 * SnapToIndex and AnimateToIndex move the content to an item. Each frame, Update predicts where
 * the coasting content will stop and adds velocity so that it lands on an item. Items rest at
 * multiples of m_contentItemSize plus the layout spacing, so that size must match the items, and
 * the drag callbacks pause snapping while the content is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class F1ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler
{
    private enum SnapType
    {
        NoSnapping,
        SnapToNearest,
        SnapToNearestInCurrentDirection,
    }


    [SerializeField] private ScrollRect m_scrollRect;
    [SerializeField] private LayoutGroup m_layoutGroup;
    /// <summary>
    /// Chooses which axis of velocity, content position and viewport is read. m_layoutGroup must be
    /// the matching HorizontalLayoutGroup or VerticalLayoutGroup, because the cast result is used
    /// without a null check.
    /// </summary>
    [SerializeField] private ScrollRectAlignment m_alignment = ScrollRectAlignment.Vertical;
    /// <summary>
    /// Template for new items. When it is null, SpawnItems indexes the children already under the
    /// layout group instead of cloning.
    /// </summary>
    [SerializeField] private GameObject m_contentItem;
    [SerializeField] private F1ScrollRectPageIndicatorGroup m_pageIndicator;

    /// <summary>
    /// Length of one item along the scroll axis. The attribute lets data serialized as
    /// m_contentHeight load into this field.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("m_contentHeight")]
    [SerializeField]
    private float m_contentItemSize;

    /// <summary>
    /// NoSnapping makes Update return at once. The other two modes differ only in preferring an
    /// item ahead in the direction of travel.
    /// </summary>
    [SerializeField] private SnapType m_snapType;
    /// <summary>
    /// When set, OnEnable replaces the layout spacing with a value derived from the screen size and
    /// clamped to the min and max below.
    /// </summary>
    [SerializeField] private bool m_autoSpacingToScreenSize;
    [SerializeField] private float m_autoSpacingInset = 30.0f;
    [SerializeField] private float m_autoSpacingMin = 10.0f;
    [SerializeField] private float m_autoSpacingMax = 200.0f;
    /// <summary>
    /// True between OnBeginDrag and OnEndDrag. Update adds no snapping velocity during that time.
    /// </summary>
    private bool m_isDragging;

    public int NumItemsInScroller { get; private set; }

    public GameObject ContentItem { get { return m_contentItem; } }

    /// <summary>
    /// Inverse of CalculateVelocityToReachTarget. At rate 0.135 the log is about -2.0, so a speed
    /// of 201 gives (1 - 201) / -2.0, about 100 units of travel.
    /// </summary>
    public float CalculateMovementDelta(float startVelocity, float decelerationRate)
    {
        return (1.0f - startVelocity) / Mathf.Log(decelerationRate);
    }

    /// <summary>
    /// With a rate between 0 and 1 the log is negative, so the result grows with distance and keeps
    /// its sign. At rate 0.135, a distance of 100 gives 1 + 100 * 2.0, about 201.
    /// </summary>
    public float CalculateVelocityToReachTarget(float distance, float decelerationRate)
    {
        return 1.0f - (distance * Mathf.Log(decelerationRate));
    }

    public void OnBeginDrag(PointerEventData data)
    {
        m_isDragging = true;
    }

    public void OnEndDrag(PointerEventData data)
    {
        m_isDragging = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (m_autoSpacingToScreenSize)
        {
            // Requires a Canvas on this object or on a parent. Dividing by its scale factor
            // converts screen pixels to canvas units.
            float canvasScale = GetComponentInParent<Canvas>().scaleFactor;

            if (m_alignment == ScrollRectAlignment.Horizontal)
            {
                HorizontalLayoutGroup horizontalGroup = m_layoutGroup as HorizontalLayoutGroup;
                // Half the screen length left beside one centred item, minus the inset. For
                // example, 1080 px at scale 1.5 is 720 units, and (720 - 500) * 0.5 - 30 = 80,
                // which is inside the 10 to 200 clamp.
                float desiredSpacing = ((Screen.width / canvasScale) - m_contentItemSize) * 0.5f - m_autoSpacingInset;
                horizontalGroup.spacing = Mathf.Clamp(desiredSpacing, m_autoSpacingMin, m_autoSpacingMax);
            }
            else
            {
                VerticalLayoutGroup verticalGroup = m_layoutGroup as VerticalLayoutGroup;
                float desiredSpacing = ((Screen.height / canvasScale) - m_contentItemSize) * 0.5f - m_autoSpacingInset;
                verticalGroup.spacing = Mathf.Clamp(desiredSpacing, m_autoSpacingMin, m_autoSpacingMax);
            }
        }
    }

    /// <summary>
    /// Resets the count and rebuilds it only from items whose SetIndex returns true. SnapToIndex
    /// uses that count for its scroll range.
    /// </summary>
    public void SpawnItems(int numItems)
    {
        NumItemsInScroller = 0;

        // Prepare items that already exist in scene
        if (m_contentItem == null)
        {
            // In existing-children mode, each active child gets its sibling position as its index,
            // so inactive siblings leave gaps in the numbering and numItems is ignored.
            int count = m_layoutGroup.transform.childCount;
            for (int i = 0; i < count; i++)
            {
                Transform child = m_layoutGroup.transform.GetChild(i);
                if ((child == null) || (!child.gameObject.activeSelf))
                {
                    continue;
                }

                F1ScrollRectItem item = child.GetComponent<F1ScrollRectItem>();
                if (item != null)
                {
                    bool isValidSpawn = item.SetIndex(i);
                    NumItemsInScroller += isValidSpawn ? 1 : 0;
                }
            }
            return;
        }

        // Prepare if spawning from the template
        for (int i = m_layoutGroup.transform.childCount; i > numItems; --i)
        {
            if (i > 0)
            {
                Destroy(m_layoutGroup.transform.GetChild(i - 1).gameObject);
            }
        }

        // The template is active while cloning, so each clone starts active and runs Awake inside
        // Instantiate, before SetIndex. It is hidden again at the end.
        m_contentItem.SetActive(true);
        for (int i = 0; i < numItems; ++i)
        {
            // Reuses the child at this position and clones the template only past the current
            // child count. Every item needs an F1ScrollRectItem, and one whose SetIndex fails is
            // hidden and not counted.
            if (i < m_layoutGroup.transform.childCount)
            {
                GameObject item = m_layoutGroup.transform.GetChild(i).gameObject;
                bool isValidSpawn = item.GetComponent<F1ScrollRectItem>().SetIndex(i);
                item.SetActive(isValidSpawn);

                NumItemsInScroller += isValidSpawn ? 1 : 0;
            }
            else
            {
                GameObject item = Instantiate<GameObject>(m_contentItem, m_layoutGroup.transform);
                bool isValidSpawn = item.GetComponent<F1ScrollRectItem>().SetIndex(i);
                item.SetActive(isValidSpawn);

                NumItemsInScroller += isValidSpawn ? 1 : 0;
            }
        }

        // The indicator group receives the valid count, so hidden items get no dot.
        if (m_pageIndicator != null)
        {
            m_pageIndicator.SetNumItemsInScroll(NumItemsInScroller);
        }

        m_contentItem.SetActive(false); // So we don't have the template item showing
    }

    public void SetSelectedIndex(int index)
    {
        if (m_pageIndicator != null)
        {
            m_pageIndicator.SetIndexSelected(index);
        }
    }

    public void Update()
    {
        // Snapping runs only while this component is active, a snap mode is set, there are
        // children and nothing is being dragged.
        if (!IsActive())
        {
            return;
        }

        if (m_snapType == SnapType.NoSnapping)
        {
            return;
        }

        if (m_layoutGroup.transform.childCount == 0)
        {
            return;
        }

        if (m_isDragging)
        {
            return;
        }

        float currentVelocity = m_alignment == ScrollRectAlignment.Vertical ? m_scrollRect.velocity.y : m_scrollRect.velocity.x;
        float currentPosition = m_alignment == ScrollRectAlignment.Vertical ? m_scrollRect.content.transform.localPosition.y : m_scrollRect.content.transform.localPosition.x;
        // Predicts the resting position by passing the speed's magnitude through
        // CalculateMovementDelta and then restoring the sign of the velocity.
        float deltaSinceLastFrame = Mathf.Sign(currentVelocity) * CalculateMovementDelta(Mathf.Abs(currentVelocity), m_scrollRect.decelerationRate);
        float posNextFrame = currentPosition + deltaSinceLastFrame;

        float minDistance = float.MaxValue;
        int minDistanceIndex = 0;
        float minOffset = float.MaxValue;
        float minDirectionalOffset = float.MaxValue;
        float spacing = m_alignment == ScrollRectAlignment.Vertical ? (m_layoutGroup as VerticalLayoutGroup).spacing : (m_layoutGroup as HorizontalLayoutGroup).spacing;

        for (int i = 0; i < m_layoutGroup.transform.childCount; ++i)
        {
            float counteredSpacing = m_contentItemSize + spacing;
            // Item i rests at -i times the pitch. For example, with size 200 and spacing 50, item
            // 2 is at -500. The loop covers every layout child, including inactive ones.
            float modifiedPosition = -i * counteredSpacing;
            float distance = modifiedPosition - currentPosition;
            float futureDistance = modifiedPosition - posNextFrame;

            // The content counts as settled when it is nearly stopped and its predicted position
            // is within 1 unit of an item, so no velocity is added this frame.
            if (Mathf.Approximately(currentVelocity, 0.0f)
                && Mathf.Abs(futureDistance) < 1.0f)
            {
                return;
            }

            // The item nearest the current position drives the page indicator. The item nearest
            // the predicted rest is the plain snap target.
            if (Mathf.Abs(distance) < Mathf.Abs(minDistance))
            {
                minDistance = distance;
                minDistanceIndex = i;
            }

            if (Mathf.Abs(futureDistance) < Mathf.Abs(minOffset))
            {
                minOffset = futureDistance;
            }

            if (Mathf.Abs(futureDistance) < Mathf.Abs(minOffset))
            {
                minOffset = futureDistance;
            }

            // In directional mode, only items ahead in the direction of travel are considered, and
            // only above 60 units per second; slower motion falls back to the nearest item.
            if (m_snapType == SnapType.SnapToNearestInCurrentDirection
                && Mathf.Abs(futureDistance) < Mathf.Abs(minDirectionalOffset)
                && Mathf.Abs(currentVelocity) > 60.0f
                && (int)Mathf.Sign(futureDistance) == (int)Mathf.Sign(currentVelocity))
            {
                minDirectionalOffset = futureDistance;
            }
        }

        SetSelectedIndex(minDistanceIndex);

        // The directional target is used only if one was found and the nearest target is more than
        // 2 units away.
        float snapOffset = minOffset;
        if (m_snapType == SnapType.SnapToNearestInCurrentDirection
            && !Mathf.Approximately(minDirectionalOffset, float.MaxValue)
            && Mathf.Abs(snapOffset) > 2.0f)
        {
            snapOffset = minDirectionalOffset;
        }

        float velocityToReachTarget = CalculateVelocityToReachTarget(snapOffset, m_scrollRect.decelerationRate);
        // The velocity is added rather than set, so each frame nudges the existing coast toward
        // the chosen item until the settled check returns early.
        m_scrollRect.velocity += m_alignment != ScrollRectAlignment.Vertical ? new Vector2(velocityToReachTarget, 0.0f) : new Vector2(0.0f, velocityToReachTarget);
    }

    /// <summary>
    /// Jumps without animation. It places index at the top, bottom or centre of the viewport,
    /// clamps that offset to the scrollable range and applies it as a normalized position.
    /// </summary>
    public void SnapToIndex(int index, ScrollSnapAlignment snapAlignment)
    {
        Vector3 validatedPosition = m_scrollRect.content.transform.localPosition;
        float spacing = m_alignment == ScrollRectAlignment.Horizontal ? (m_layoutGroup as HorizontalLayoutGroup).spacing : (m_layoutGroup as VerticalLayoutGroup).spacing;
        float counteredSpacing = m_contentItemSize + spacing;
        // Viewport size along the scroll axis: width for horizontal, height for vertical.
        float screenHeight = m_alignment == ScrollRectAlignment.Horizontal ? m_scrollRect.viewport.rect.width : m_scrollRect.viewport.rect.height;

        // Clearing the velocity stops inertia from carrying the content away after the jump.
        m_scrollRect.velocity = Vector2.zero;
        // With pitch 250, viewport 600 and index 3, the vertical offset is 750 for top, 750 - 175
        // = 575 for centre and 750 - 350 = 400 for bottom. Horizontal uses the negated values.
        if (snapAlignment == ScrollSnapAlignment.SnapToTop)
        {
            if (m_alignment == ScrollRectAlignment.Vertical)
            {
                validatedPosition.y = index * counteredSpacing;
            }
            else
            {
                validatedPosition.x = -(index * counteredSpacing);
            }
        }
        else if (snapAlignment == ScrollSnapAlignment.SnapToBottom)
        {
            if (m_alignment == ScrollRectAlignment.Vertical)
            {
                validatedPosition.y = (index * counteredSpacing) - (screenHeight - counteredSpacing);
            }
            else
            {
                validatedPosition.x = -((index * counteredSpacing) - (screenHeight - counteredSpacing));
            }
        }
        else if (snapAlignment == ScrollSnapAlignment.SnapToCenter)
        {
            if (m_alignment == ScrollRectAlignment.Vertical)
            {
                validatedPosition.y = (index * counteredSpacing) - ((screenHeight - counteredSpacing) / 2);
            }
            else
            {
                validatedPosition.x = -((index * counteredSpacing) - ((screenHeight - counteredSpacing) / 2));
            }
        }

        // The range is the valid items' length minus the viewport, so 10 items give 2500 - 600 =
        // 1900. Vertical is flipped because 1 means the top, so an offset of 750 maps to about
        // 0.61.
        float maxScroll = (counteredSpacing * NumItemsInScroller) - screenHeight;
        float pos = 0.0f;
        Vector2 normalizedPos = new Vector2(0, 0);
        if (m_alignment == ScrollRectAlignment.Vertical)
        {
            validatedPosition.y = Mathf.Max(validatedPosition.y, 0);
            validatedPosition.y = Mathf.Min(validatedPosition.y, maxScroll);
            pos = 1.0f - (validatedPosition.y / maxScroll);
            normalizedPos.y = pos;
        }
        else
        {
            validatedPosition.x = Mathf.Min(validatedPosition.x, 0);
            validatedPosition.x = Mathf.Max(validatedPosition.x, -maxScroll);
            pos = validatedPosition.x / -maxScroll;
            normalizedPos.x = pos;
        }

        m_scrollRect.normalizedPosition = normalizedPos;
        SetSelectedIndex(index);
    }

    /// <summary>
    /// Replaces the velocity with the one that covers the distance to -index * pitch, the same
    /// target Update uses. The indicator switches immediately, not when the content arrives.
    /// </summary>
    public void AnimateToIndex(int index)
    {
        float currentPosition = m_alignment == ScrollRectAlignment.Vertical ? m_scrollRect.content.transform.localPosition.y : m_scrollRect.content.transform.localPosition.x;
        float spacing = m_alignment == ScrollRectAlignment.Horizontal ? (m_layoutGroup as HorizontalLayoutGroup).spacing : (m_layoutGroup as VerticalLayoutGroup).spacing;
        float counteredSpacing = m_contentItemSize + spacing;
        float modifiedPosition = -index * counteredSpacing;
        float distanceToTarget = modifiedPosition - currentPosition;
        float velocityToReachTarget = CalculateVelocityToReachTarget(distanceToTarget, m_scrollRect.decelerationRate);
        m_scrollRect.velocity = m_alignment != ScrollRectAlignment.Vertical ? new Vector2(velocityToReachTarget, 0.0f) : new Vector2(0.0f, velocityToReachTarget);
        SetSelectedIndex(index);
    }

    public void DeleteAllItems()
    {
        // Destroys every layout child from back to front. NumItemsInScroller keeps its old value
        // until the next SpawnItems.
        for (int i = m_layoutGroup.transform.childCount; i > 0; --i)
        {
            Destroy(m_layoutGroup.transform.GetChild(i - 1).gameObject);
        }
    }
}
