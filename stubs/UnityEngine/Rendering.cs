// Stand-in for Unity's engine (UnityEngine.Camera, Light, Renderer, MeshRenderer, MeshFilter,
// TrailRenderer, Mesh, TextMesh, RenderSettings and UnityEngine.Rendering's enums): holders of
// the values set on them; nothing is drawn. A camera still projects points between world,
// viewport and screen (Screen's size) through its transform and field of view.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        /// <summary>
        /// Called before and after a camera renders; as nothing renders, never called.
        /// </summary>
        public static CameraCallback onPreCull;
        public static CameraCallback onPostRender;

        float m_fieldOfView = 60f;

        /// <summary>
        /// The first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The camera now rendering: none.
        /// </summary>
        public static Camera current
        {
            get { return null; }
        }

        public float fieldOfView
        {
            get { return m_fieldOfView; }
            set { m_fieldOfView = value; }
        }

        static float Aspect()
        {
            return (float)Screen.width / Screen.height;
        }

        public void Render()
        {
        }

        /// <summary>
        /// (0,0) bottom left to (1,1) top right; z is the distance in front of the camera.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * Aspect();
            return new Vector3(
                0.5f + 0.5f * local.x / (local.z * halfWidth),
                0.5f + 0.5f * local.y / (local.z * halfHeight),
                local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
            float halfWidth = halfHeight * Aspect();
            var local = new Vector3(
                (position.x - 0.5f) * 2f * halfWidth * position.z,
                (position.y - 0.5f) * 2f * halfHeight * position.z,
                position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }
    }

    public partial class Light : Behaviour
    {
        LightType m_type = LightType.Directional;
        Color m_color = Color.white;
        float m_intensity = 1f;

        public LightType type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public float intensity
        {
            get { return m_intensity; }
            set { m_intensity = value; }
        }

        /// <summary>
        /// The enabled lights of that type on objects of that layer.
        /// </summary>
        public static Light[] GetLights(LightType type, int layer)
        {
            return Array.FindAll(FindObjectsOfType<Light>(), l => l.enabled && l.m_type == type && l.gameObject.layer == layer);
        }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2
    }

    public partial class Renderer : Component
    {
        bool m_enabled = true;
        Material[] m_sharedMaterials = new Material[0];
        [NonSerialized] bool m_ownsMaterial;
        int m_lightmapIndex = -1;
        Vector4 m_lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);
        ShadowCastingMode m_shadowCastingMode = ShadowCastingMode.On;
        LightProbeUsage m_lightProbeUsage = LightProbeUsage.BlendProbes;
        ReflectionProbeUsage m_reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        bool m_receiveShadows = true;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// Whether a camera sees it: nothing renders, so never.
        /// </summary>
        public bool isVisible
        {
            get { return false; }
        }

        public Material sharedMaterial
        {
            get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
            set
            {
                if (m_sharedMaterials.Length == 0)
                {
                    m_sharedMaterials = new Material[1];
                }
                m_sharedMaterials[0] = value;
                m_ownsMaterial = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_sharedMaterials.Clone(); }
            set { m_sharedMaterials = (Material[])(value ?? new Material[0]).Clone(); }
        }

        /// <summary>
        /// This renderer's own copy of its first material, made when first asked for.
        /// </summary>
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (!m_ownsMaterial && shared != null)
                {
                    sharedMaterial = Instantiate(shared);
                    m_ownsMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                m_ownsMaterial = true;
            }
        }

        public int lightmapIndex
        {
            get { return m_lightmapIndex; }
            set { m_lightmapIndex = value; }
        }

        public Vector4 lightmapScaleOffset
        {
            get { return m_lightmapScaleOffset; }
            set { m_lightmapScaleOffset = value; }
        }

        public ShadowCastingMode shadowCastingMode
        {
            get { return m_shadowCastingMode; }
            set { m_shadowCastingMode = value; }
        }

        public LightProbeUsage lightProbeUsage
        {
            get { return m_lightProbeUsage; }
            set { m_lightProbeUsage = value; }
        }

        public ReflectionProbeUsage reflectionProbeUsage
        {
            get { return m_reflectionProbeUsage; }
            set { m_reflectionProbeUsage = value; }
        }

        public bool receiveShadows
        {
            get { return m_receiveShadows; }
            set { m_receiveShadows = value; }
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class TrailRenderer : Renderer
    {
        float m_time = 5f;

        public float time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        /// <summary>
        /// No trail points are kept, so this has nothing to remove. Unity's Clear drops the trail's
        /// recorded points.
        /// </summary>
        public void Clear()
        {
        }
    }

    public partial class MeshFilter : Component
    {
        Mesh m_mesh;

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }

        public Mesh mesh
        {
            // This returns the shared mesh itself, so changes through it reach every filter that
            // shares it. Unity's getter first makes and assigns a copy of the shared mesh.
            get { return m_mesh; }
            set { m_mesh = value; }
        }
    }

    public sealed partial class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Vector4[] m_tangents = new Vector4[0];
        Vector2[] m_uv = new Vector2[0];
        Color32[] m_colors32 = new Color32[0];
        int[] m_triangles = new int[0];

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set { m_vertices = (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_normals.Clone(); }
            set { m_normals = (Vector3[])value.Clone(); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_tangents.Clone(); }
            set { m_tangents = (Vector4[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_uv.Clone(); }
            set { m_uv = (Vector2[])value.Clone(); }
        }

        public Color32[] colors32
        {
            get { return (Color32[])m_colors32.Clone(); }
            set { m_colors32 = (Color32[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])m_triangles.Clone(); }
            // No check is made here. Unity reports an error and rejects triangles whose indices
            // point past the vertex count. It likewise rejects normals, uv or colors whose length
            // differs from the vertex count.
            set { m_triangles = (int[])value.Clone(); }
        }

        /// <summary>
        /// Bounds are only used to draw; nothing to do.
        /// </summary>
        public void RecalculateBounds()
        {
        }
    }

    public partial class TextMesh : Component
    {
    }

    public static partial class RenderSettings
    {
        public static bool fog { get; set; }

        /// <summary>
        /// The scene's sky material; a scene starts with Unity's default one.
        /// </summary>
        public static Material skybox { get; set; } = new Material((Shader)null) { name = "Default-Skybox" };
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }
}
