// Stand-in for Unity's UI (UnityEngine.UI: Toggle, ToggleGroup): an on/off control and the group
// in which at most one toggle is on. Setting isOn to a new value calls onValueChanged; a toggle
// turned on turns the others of its group off. No input is read: a host or a test sets isOn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
        }

        public ToggleEvent onValueChanged
        {
            get { return m_OnValueChanged; }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                if (value && m_Group != null)
                {
                    m_Group.TurnOthersOff(this);
                }
                m_OnValueChanged.Invoke(value);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null)
            {
                m_Group.m_Toggles.Add(this);
            }
        }

        protected override void OnDisable()
        {
            if (m_Group != null)
            {
                m_Group.m_Toggles.Remove(this);
            }
            base.OnDisable();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [NonSerialized] internal readonly List<Toggle> m_Toggles = new List<Toggle>();

        public void SetAllTogglesOff()
        {
            foreach (Toggle toggle in m_Toggles.ToArray())
            {
                toggle.isOn = false;
            }
        }

        internal void TurnOthersOff(Toggle on)
        {
            foreach (Toggle toggle in m_Toggles.ToArray())
            {
                if (toggle != on)
                {
                    toggle.isOn = false;
                }
            }
        }
    }
}
