/*
 * Moves a UI object after the pointer during a drag, with optional eased movement and a tilt that
 * follows its speed. OnBeginDrag checks that the object is interactable and that GestureController
 * allows dragging, and can turn away a drag whose first mouse direction is wrong. It then blocks
 * further drags through GestureController, may reparent to the drag canvas, and starts UpdateDrag.
 * OnDrag only stores the target; the coroutine moves the transform every frame while m_isDragging
 * is true. OnEndDrag clears that flag, which ends the loop, and undoes the parent, gesture and
 * tilt changes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Allows an object to be dragged around. Includes options for tilt, and restricting drag direction.
/// </summary>
public class UIDraggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Drag starting direction
    /// </summary>
    public enum DragStartDirection
    {
        Any,
        Vertical,
        Horizontal,
        Up,
        Down,
        Left,
        Right
    }

    [SerializeField] private bool                   m_interactable   = true;	//Enable dragging?
    
    [SerializeField] private bool                   m_lerpPosition   = true;	//Interpolate to target position?
    /// <summary>
    /// Fraction per frame is unscaledDeltaTime times this rate, e.g. at 60 fps 20/60 ≈ 0.33 of the
    /// remaining distance, whatever Time.timeScale is.
    /// </summary>
    [SerializeField] private float                  m_lerpRate       = 20f;
    
    [SerializeField] private bool                   m_tilt           = true;	//Tilt while dragging?
    [SerializeField] [Range(0f, 0.15f)] 
    private float                                   m_tiltAmount     = 0.02f;	//Amount of tilt while dragging
    [SerializeField] [Range(0f, 90f)] 
    private float                                   m_tiltLimit      = 45f;
    [SerializeField] private float                  m_tiltLerpRate   = 20f;
    
    [SerializeField] private Transform              m_dragCanvas;	            //Canvas to drag on
    
    /// <summary>
    /// Any skips the direction check; the other values are tested against m_tolerance in
    /// OnBeginDrag.
    /// </summary>
    [SerializeField] private DragStartDirection     m_dragStartDirection;
    [SerializeField][Range(0.05f,0.95f)] 
    private float                                   m_tolerance      = 0.5f;
    
    private IEnumerator                             m_coroutine;
    
    /// <summary>
    /// Starts true, so OnDisable also runs OnEndDrag on an object that has never been dragged.
    /// </summary>
    private bool                                    m_isDragging     = true;	//is the game object being dragged?
    private Transform                               m_defaultCanvas;
    private Vector3                                 m_targetPosition = Vector3.zero;
    private Vector3                                 m_lastPosition   = Vector3.zero;
    
    /// <summary>
    /// Cached once in Awake, so a drag canvas assigned later is ignored.
    /// </summary>
    private bool                                    m_hasDragCanvas;
    
    private void Awake()
    {
        m_hasDragCanvas = m_dragCanvas != null;
    }
    
    private void OnDisable()	//Called when game object is deactivated
    {
        if(m_isDragging)
        {
            OnEndDrag(null);    //finish the drag
        }
    }

    /// <summary>
    /// Called when the drag event begin.
    /// </summary>
    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        if(!m_interactable || !GestureController.CanDrag)
        {
            return;
        }

        if(m_dragStartDirection != DragStartDirection.Any) {
            // Raw mouse-axis movement this frame; with no movement the normalized vector is zero,
            // every dot product is 0 and the drag is turned away.
            Vector2 direction = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")).normalized;

            float tolerance = 0f;
            
            switch(m_dragStartDirection) {
                case DragStartDirection.Horizontal:
                    // The absolute value lets both left and right pass, and Vertical does the same
                    // for up and down.
                    tolerance = Mathf.Abs(Vector2.Dot(direction, Vector2.left));
                    break;
                case DragStartDirection.Vertical:
                    tolerance = Mathf.Abs(Vector2.Dot(direction, Vector2.up));
                    break;
                case DragStartDirection.Up:
                    tolerance = Vector2.Dot(direction, Vector2.up);
                    break;
                case DragStartDirection.Down:
                    tolerance = Vector2.Dot(direction, -Vector2.up);
                    break;
                case DragStartDirection.Left:
                    tolerance = Vector2.Dot(direction, Vector2.left);
                    break;
                case DragStartDirection.Right:
                    tolerance = Vector2.Dot(direction, Vector2.right);
                    break;
            }

            // With the default tolerance 0.5 the limit is 0.5, so for Up a direction of (0.6, 0.8)
            // gives 0.8 and passes, while (0.9, 0.44) gives 0.44 and fails.
            if(tolerance < 1f - m_tolerance) {
                return;
            }
        }
        
        GestureController.EnableDrag(false);
        
        if(m_hasDragCanvas)
        {
            // Only the parent from the first drag is stored; later drags restore to that same
            // parent.
            if(m_defaultCanvas == null)	//Remember the original parent
            {
                m_defaultCanvas = this.transform.parent;
            }
            transform.SetParent(m_dragCanvas);	//Parent the object to the UI canvas so it does not disappear behind other UI elements
        }

        m_isDragging = true;
        // The 2D pointer position becomes the target with z set to 0.
        m_targetPosition = eventData.position;
        // Starting point for the first tilt velocity sample.
        m_lastPosition = transform.position;

        // Stops a loop left over from an earlier drag so that two never move the object together.
        if(m_coroutine != null) 
        {
            StopCoroutine(m_coroutine); 
        }
        m_coroutine = UpdateDrag();
        StartCoroutine(m_coroutine);
    }
    
    /// <summary>
    ///	Called when the object is being dragged
    /// </summary>
    public virtual void OnDrag(PointerEventData eventData)
    {
        if(m_isDragging)
        {
            m_targetPosition = eventData.position;
        }
    }
    
    /// <summary>
    /// Called when the drag event ends.
    /// </summary>
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        // Clearing this flag makes UpdateDrag leave its loop on its next pass; eventData is never
        // read, so null is accepted.
        m_isDragging = false;
        
        GestureController.EnableDrag(true);
        
        if(m_hasDragCanvas && m_defaultCanvas != null)
        {
            transform.SetParent(m_defaultCanvas);	//Set the parent back to the original canvas
        }

        if(m_tilt)
        {
            transform.localRotation = Quaternion.identity;	//Reset the tilt
        }
        
        if(m_coroutine != null)
        {
            StopCoroutine(UpdateDrag());
        }
    }
    
    protected virtual IEnumerator UpdateDrag()
    {
        while(m_isDragging)
        {
            if(m_lerpPosition)
            {
                transform.position = Vector3.Lerp(transform.position, m_targetPosition, Time.unscaledDeltaTime * m_lerpRate);
            }
            else
            {
                transform.position = m_targetPosition;
            }

            if(m_tilt)
            {
                Vector3 currentPosition = transform.position;
                // Velocity in units per second, e.g. moving right at 1000 units/s with tilt amount
                // 0.02 gives tiltY 20 degrees, and 3000 units/s would give 60, clamped to the
                // default limit of 45.
                Vector3 delta = (currentPosition - m_lastPosition) / Time.unscaledDeltaTime;
                
                float tiltX = Mathf.Clamp(-delta.y * m_tiltAmount, -m_tiltLimit, m_tiltLimit);
                float tiltY = Mathf.Clamp(delta.x * m_tiltAmount, -m_tiltLimit, m_tiltLimit);
                
                transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(tiltX, tiltY, 0), Time.unscaledDeltaTime * m_tiltLerpRate);
                
                m_lastPosition = currentPosition;
            }
            
            // stop dragging once the object is no longer interactable
            if(!m_interactable) 
            {
                // Sets m_isDragging false, so the loop exits after this frame's yield.
                OnEndDrag(null);
            }
            
            yield return null;
        }
    }
}
