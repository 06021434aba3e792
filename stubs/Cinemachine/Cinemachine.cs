// Stand-in for Cinemachine (Cinemachine: virtual cameras, their pipeline components, the brain,
// target groups, lens settings): holders of the values set on them. The brain's live camera is
// the enabled virtual camera of highest Priority (the latest enabled on a tie), and the brain puts
// its own transform where that camera is, after Update. Virtual cameras do not aim or follow by
// themselves.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cinemachine
{
    public sealed class CinemachineCore
    {
        public enum Stage
        {
            Body,
            Aim
        }

        public delegate float AxisInputDelegate(string axisName);

        /// <summary>
        /// Where camera components would read input axes from; a holder.
        /// </summary>
        public static AxisInputDelegate GetInputAxis;
    }

    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        static readonly List<CinemachineVirtualCameraBase> s_enabled = new List<CinemachineVirtualCameraBase>();

        [SerializeField] int m_Priority = 10;
        [SerializeField] Transform m_LookAt;
        [SerializeField] Transform m_Follow;

        public int Priority
        {
            get { return m_Priority; }
            set { m_Priority = value; }
        }

        public Transform LookAt
        {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }

        public Transform Follow
        {
            get { return m_Follow; }
            set { m_Follow = value; }
        }

        public GameObject VirtualCameraGameObject
        {
            get { return this == null ? null : gameObject; }
        }

        protected virtual void OnEnable()
        {
            s_enabled.Remove(this);
            s_enabled.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_enabled.Remove(this);
        }

        internal static CinemachineVirtualCameraBase Live()
        {
            CinemachineVirtualCameraBase live = null;
            foreach (CinemachineVirtualCameraBase camera in s_enabled)
            {
                if (live == null || camera.m_Priority >= live.m_Priority)
                {
                    live = camera;
                }
            }
            return live;
        }
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens;

        public CinemachineComponentBase GetCinemachineComponent(CinemachineCore.Stage stage)
        {
            foreach (CinemachineComponentBase component in GetComponentsInChildren<CinemachineComponentBase>(true))
            {
                if (component.Stage == stage)
                {
                    return component;
                }
            }
            return null;
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            return GetComponentInChildren<T>(true);
        }
    }

    public class CinemachineMixingCamera : CinemachineVirtualCameraBase
    {
    }

    /// <summary>
    /// A stage of a virtual camera's pipeline: a component on the camera's object or a child.
    /// </summary>
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
        public abstract CinemachineCore.Stage Stage { get; }
    }

    public class CinemachineComposer : CinemachineComponentBase
    {
        public float m_HorizontalDamping;
        public float m_VerticalDamping;

        public override CinemachineCore.Stage Stage
        {
            get { return CinemachineCore.Stage.Aim; }
        }
    }

    public class CinemachineOrbitalTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset;

        public override CinemachineCore.Stage Stage
        {
            get { return CinemachineCore.Stage.Body; }
        }
    }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public CinemachineVirtualCameraBase ActiveVirtualCamera
        {
            get { return CinemachineVirtualCameraBase.Live(); }
        }

        void LateUpdate()
        {
            CinemachineVirtualCameraBase live = ActiveVirtualCamera;
            if (live != null)
            {
                transform.SetPositionAndRotation(live.transform.position, live.transform.rotation);
            }
        }
    }
}
