using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//only works with scroll rects on orthogonal axis (ie two scroll rects, one vertical one other horizontal
/// <summary>
/// A handy drag propogator. When dragging Object, this component can handle the movement without blocking other scroll rects. 
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class UIDragPropagator : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
{
    [SerializeField] private ScrollRect             m_blockedScrollRect;  //The scroll rect you wish to move around to normally. IE what this component blocks
    [SerializeField] private ScrollRectAlignment    m_thisScrollAlignment;
    /// <summary>
    /// This is measured in screen pixels along the axis that this scroll rect does not scroll.
    /// </summary>
    [SerializeField] private float                  m_deadZoneSize = 100f;     //How much does the drag have to vary by to not pass the drag information on to the blockedScrollRec?
    
    private ScrollRect                              m_thisScrollRect;          //Reference to the scroll rect this is attached to

    private IDragHandler[]                          m_blockedScrollRectDragHandlers;    //All the drag handler components on the blockedScrollRect
    private IEndDragHandler[]                       m_blockedScrollRectDragEndHandlers; //All the end drag handler components on the blockedScrollRect
    private IBeginDragHandler[]                     m_blockedScrollRectDragBeginHandlers;//All the darg start handler components on the blockedScrollRect
    
    /// <summary>
    /// This is true by default and is reset to true at every drag end, so each new gesture starts
    /// out owned by this scroll rect.
    /// </summary>
    private bool    m_isDraggingThisScroll = true; //Are we dragging the scroll rect this is atted to?
    private Vector2 m_positionStartedDraggingParent = Vector2.zero; //[Where we were when we started]
    
    //Find all the drag handlers on the dealing scroll rect
    public void Awake()
    {
        // The blocked scroll rect must be assigned in the inspector, or these calls throw.
        m_blockedScrollRectDragHandlers = m_blockedScrollRect.GetComponents<IDragHandler>();
        m_blockedScrollRectDragEndHandlers = m_blockedScrollRect.GetComponents<IEndDragHandler>();
        m_blockedScrollRectDragBeginHandlers = m_blockedScrollRect.GetComponents<IBeginDragHandler>();
        m_thisScrollRect = GetComponent<ScrollRect>();
    }
    
    //Check if we havent moved enough from where we started to end the drag of this scroll rect. Will switch over to dealing scroll rect is so.
    private bool IsDraggingThisScroll(PointerEventData data)
    {
        if (!m_isDraggingThisScroll)
        {
            return false;
        }

        float toCheckAgainstDeadZone = 0;
        switch(m_thisScrollAlignment)
        {
            case ScrollRectAlignment.Horizontal:
                // For a horizontal scroll rect, only vertical travel from the press point counts.
                // With the default of 100, moving 120 pixels vertically hands the drag over.
                toCheckAgainstDeadZone = data.pressPosition.y - data.position.y;
                break;
            
            case ScrollRectAlignment.Vertical:
                toCheckAgainstDeadZone = data.pressPosition.x - data.position.x;
                break;
        }
        
        // Once the travel passes the dead zone, the switch is one-way until the drag ends. Further
        // calls then return false at the early check.
        if (Mathf.Abs(toCheckAgainstDeadZone) > m_deadZoneSize)
        {
            m_isDraggingThisScroll = false;
            // This scroll rect is disabled so that it stops moving for the rest of the gesture.
            m_thisScrollRect.enabled = false;   //temporarily disable the scrollRect - IE stop blocking.
            // This value is recorded but not read anywhere in this class.
            m_positionStartedDraggingParent = data.position;
            
            //start the drag on the dealing scroll zone instead
            for (var i = 0; i < m_blockedScrollRectDragBeginHandlers.Length; i++)
            {
                // The blocked scroll rect is started fresh from the current position, so its own
                // drag begins at the handover point rather than the press point.
                m_blockedScrollRectDragBeginHandlers[i].OnBeginDrag(data);
            }
            return false;
        }
        
        return true;
    }

    //Called everywhere the blocked scroll rect is dragging. Pass on information how we want it
    public void OnDrag(PointerEventData data)
    {   
        if (IsDraggingThisScroll(data))
        {
            // While this scroll rect owns the drag, the blocked rect still receives events, but
            // with no delta and the press position, so it stays still.
            data.delta = Vector2.zero;
            data.position = data.pressPosition;
        }
        
        for (var i = 0; i < m_blockedScrollRectDragHandlers.Length; i++)
        {
            m_blockedScrollRectDragHandlers[i].OnDrag(data);
        }
    }

    //Called everywhere the blocked scroll rect begins dragging. Pass on information how we want it
    public void OnBeginDrag(PointerEventData data)
    {
        if (IsDraggingThisScroll(data))
        {
            data.delta = Vector2.zero;
            data.position = data.pressPosition;
        }
        
        for (var i = 0; i < m_blockedScrollRectDragBeginHandlers.Length; i++)
        {
           m_blockedScrollRectDragBeginHandlers[i].OnBeginDrag(data);
        }
    }
    
    //Called everywhere the blocked scroll rect ends dragging. Pass on information how we want it
    public void OnEndDrag(PointerEventData data)
    {
        if (IsDraggingThisScroll(data))
        {
            data.delta = Vector2.zero;
            data.position = data.pressPosition;
        }
        
        // The state is reset before forwarding the end event, so the next gesture starts owned by
        // this scroll rect again.
        m_isDraggingThisScroll = true;
        m_thisScrollRect.enabled = true;    //re-enable the scroll rect.
        
        for (var i = 0; i < m_blockedScrollRectDragEndHandlers.Length; i++)
        {
            m_blockedScrollRectDragEndHandlers[i].OnEndDrag(data);
        }
    }
}
