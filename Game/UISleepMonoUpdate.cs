using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Disables components that have update requirments when not in the UI scene. 
/// </summary>
public class UISleepMonoUpdate : UIBehaviour
{
    /// <summary>
    /// Object whose update call we wish to sleep. Normally a component that polls data from another class.
    /// </summary>
    public MonoBehaviour TargetScript
    {
        get
        {
            return this.m_target;
        }

        set
        {
            this.m_target = value;
            // The cached flag is kept in step so that later checks avoid Unity's overloaded null
            // comparison.
            this.m_hasTarget = this.m_target != null;
        }
    }


    /// <summary>
    /// Graphic component we are to assume represents the ui scene.
    /// </summary>
    public UnityEngine.UI.Graphic TargetGraphic
    {
        get
        {
            return this.m_graphic;
        }

        set
        {
            this.m_graphic = value;
            this.m_hasGraphic = this.m_graphic != null;
        }
    }
    
    [SerializeField] private MonoBehaviour              m_target;
    [SerializeField] private UnityEngine.UI.Graphic     m_graphic;
    
    private bool                                        m_hasGraphic;
    private bool                                        m_hasTarget;
    
    /// <summary>
    /// Find out what we should track depending on if they were set on the object prior to game running 
    /// </summary>
    protected override void Awake()
    {
        this.m_hasGraphic = this.m_graphic != null;
        this.m_hasTarget = this.m_target != null;
        
        if(!m_hasGraphic)
        {
            // If no graphic was set in the inspector, the first one found in the children is used.
            m_graphic = GetComponentInChildren<UnityEngine.UI.Graphic>();
            m_hasGraphic = m_graphic != null;
        }

        base.Awake();
    }
    
    //Check if our canvas has been disabled. Do we need to sleep our updates?
    protected override void OnCanvasHierarchyChanged()
    {
        if(this.m_hasGraphic &&
           this.m_hasTarget)
        {
            if(this.m_graphic.isActiveAndEnabled)
            {
                // The target runs only while the graphic is active and its canvas is enabled.
                // Nothing changes if either reference is missing.
                this.m_target.enabled = m_graphic.canvas.enabled;
            }
            else
            {
                this.m_target.enabled = false;
            }
        }
        
        base.OnCanvasHierarchyChanged();
    }
    
}
