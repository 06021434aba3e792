using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Multipurpose scaler for adaptive UI. Allows the creation or removal of duplicate UI component for specific screen layout.
/// </summary>
[ExecuteInEditMode] //so we can see how it looks in the editor
[RequireComponent(typeof(RectTransform))]   //Unlikely to get used without this component
public partial class UIMultiRect : UIBehaviour
{
    public enum ScreenLayoutType
    {
        None,	    //The entire collection of rect will not be checked, component must be searched for by script
        Portrait,	//Custom options for portrait devices (width < height)
        Landscape,	//Custom options for landscape devices (height < width)
        Portrait_iPad,  //same but for ipads in portrait and landscape (square-ish)
        Landscape_iPad
    }

    /// <summary>
    /// Class containing information allowing version of UI containing multiple RectTransforms
    /// to be adaptable to different layouts without the need for scripting.
    /// </summary>
    [Serializable]
    public partial class RectTransformOverride
    {
        public int m_index;
        public ScreenLayoutType m_layoutType;
        public Vector2 m_sizeDelta;
        public Vector2 m_anchorMin;
        public Vector2 m_anchorMax;
        public Vector2 m_pivot;

        public bool m_expanded;
        public bool m_selected;

        public RectTransformOverride(ScreenLayoutType layoutType = ScreenLayoutType.Portrait)
        {
            m_index = -1;
            // This assignment is overwritten by the layoutType parameter below.
            m_layoutType = ScreenLayoutType.Portrait;
            m_anchoredPosition3D = Vector3.zero;
            m_sizeDelta = new Vector2(100, 100);
            m_anchorMin = Vector2.zero;
            m_anchorMax = Vector2.zero;
            m_pivot = Vector2.zero;
            m_localRotation = Vector3.zero;
            m_localScale = Vector3.one;

            m_layoutType = layoutType;
        }

        public void Refresh(int index)
        {
            m_index = index;
        }

        public void Clone(RectTransform source)
        {
            if (source != null)
            {
                m_anchoredPosition3D = new Vector3(source.anchoredPosition3D.x,
                                                   source.anchoredPosition3D.y,
                                                   source.anchoredPosition3D.z);

                m_sizeDelta = new Vector2(source.sizeDelta.x, source.sizeDelta.y);

                m_anchorMin = new Vector2(source.anchorMin.x, source.anchorMin.y);

                m_anchorMax = new Vector2(source.anchorMax.x, source.anchorMax.y);

                m_pivot = new Vector2(source.pivot.x, source.pivot.y);

                m_localRotation = new Vector3(source.localEulerAngles.x,
                                              source.localEulerAngles.y,
                                              source.localEulerAngles.z);
                m_localScale = new Vector3(source.localScale.x,
                                           source.localScale.y,
                                           source.localScale.z);
            }
        }

        public void Apply(RectTransform target)
        {
            if (target != null)
            {
                target.anchoredPosition3D = new Vector3(m_anchoredPosition3D.x,
                                                        m_anchoredPosition3D.y,
                                                        m_anchoredPosition3D.z);
                target.sizeDelta = new Vector2(m_sizeDelta.x, m_sizeDelta.y);
                target.anchorMin = new Vector2(m_anchorMin.x, m_anchorMin.y);
                target.anchorMax = new Vector2(m_anchorMax.x, m_anchorMax.y);
                target.pivot = new Vector2(m_pivot.x, m_pivot.y);
                target.localRotation = Quaternion.Euler(new Vector3(m_localRotation.x,
                                                                    m_localRotation.y,
                                                                    m_localRotation.z));
                target.localScale = new Vector3(m_localScale.x,
                                                m_localScale.y,
                                                m_localScale.z);
            }
        }
    }

    [SerializeField] private RectTransformOverride[]    m_overrides;  //Array storing all the different rect layout data for different screens

    [SerializeField] private bool                       m_autoUpdate = true;	//Automatically update overrideArray with any change to RectTransform in game?
    
    private UnityEngine.UI.Graphic                      m_graphic;
    private bool                                        m_hasGraphic;
    private ScreenLayoutType                            m_currentLayout;

    //Check the layout type and decide if  we should update or not.
    private void Update()
    {
        float width  = Screen.width;
        float height = Screen.height;
        var detected = ScreenLayoutType.Portrait;
                
        if(width > height)//Check if we are in landscape mode
        {
            detected = ScreenLayoutType.Landscape;
        }
        
        // A short/long side ratio above 0.665 counts as a tablet. For example, 1536x2048 gives
        // 0.75, which is a tablet, while 1080x1920 gives 0.5625, which is a phone.
        if(Mathf.Min(width,height) / Mathf.Max(width, height) > 0.665f)//is it an ipad?
        {
            detected = (detected == ScreenLayoutType.Portrait) ? ScreenLayoutType.Portrait_iPad :
                                                                 ScreenLayoutType.Landscape_iPad;
        }

        // In the editor this check runs every frame, so edits to the RectTransform can be copied
        // back into the override.
        if (!Application.isPlaying || m_currentLayout != detected)
        {
            CheckAndUpdate(detected);
        }
    }

    //Perform the update
    private void CheckAndUpdate(ScreenLayoutType layoutType)
    {
        bool found = false;
        RectTransformOverride found_override = null;

        if (m_overrides != null)
        {
            //Find the appropriate override if we have one
            for (int n = 0; n < m_overrides.Length; ++n)
            {
                // Only the first override matching the layout is used. Later duplicates of that
                // layout are deselected.
                if (!found && 
                    layoutType == m_overrides[n].m_layoutType)
                {
                    m_overrides[n].m_selected = m_autoUpdate;
                    found = true;
                    found_override = m_overrides[n];
                }
                else 
                {
                    m_overrides[n].m_selected = false;
                }
            }   
        }
        if (!found)
        {
           //In the event we do not find an iPad layout, see if we should apply the matching phone layout in its place.
           ScreenLayoutType layout_check = ScreenLayoutType.None;
           switch (layoutType)
           {
               case ScreenLayoutType.Portrait_iPad: layout_check = ScreenLayoutType.Portrait; break;
               case ScreenLayoutType.Landscape_iPad: layout_check = ScreenLayoutType.Landscape; break;
           }

           if (layout_check != ScreenLayoutType.None)
           {
               // This runs only when nothing matched. Overrides must not be null here, because
               // this loop does not check for it.
               for (int n = 0; n < m_overrides.Length; ++n) 
               {
                   if (!found &&
                       layout_check == m_overrides[n].m_layoutType)
                   {
                       m_overrides[n].m_selected = m_autoUpdate;
                       found = true;
                       found_override = m_overrides[n];
                       break;
                   }
               }
           }
        }
        if (found)
        {
            var tf = GetComponent<RectTransform>();

            // The override is applied only when the layout changes. If the layout is unchanged and
            // the game is not playing, the current transform is saved into the override instead.
            if (m_currentLayout != layoutType)
            {
                m_currentLayout = layoutType;
                found_override.Apply(tf);
            }
            else if (m_autoUpdate &&
                     !Application.isPlaying)
            {
                found_override.Clone(tf);
            }
        }
    }

    //Find our graphics on start
    protected override void Start()
    {
        m_graphic = GetComponentInChildren<UnityEngine.UI.Graphic>();
        m_hasGraphic = m_graphic != null;
        
        base.Start();
    }
    
    //When our canvas hierarchy changes, enable or disable this object accoridngly.
    protected override void OnCanvasHierarchyChanged()
    {
        if(m_hasGraphic)
        {
            if(m_graphic.isActiveAndEnabled)
            {
                // The component follows its canvas's enabled state. It turns itself off while its
                // graphic is inactive.
                enabled = m_graphic.canvas.enabled;
            }
            else
            {
                enabled = false;
            }
        }
        
        base.OnCanvasHierarchyChanged();
    }
    
}
