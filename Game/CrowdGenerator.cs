/*
 * Builds four imposter crowd meshes from serialised per-direction point data and, for each camera,
 * shows only the one whose direction best matches the view. Awake rebuilds the meshes when
 * m_serialised is set and subscribes SetVisible to a static delegate, so SetCameraTypeAll reaches
 * every instance. OnEnable hooks Camera.onPreCull and Camera.onPostRender. The pre-cull hook
 * enables a single direction mesh and hides the lightmapping renderer, and the post-render hook
 * re-enables both. CreateMeshes clears old children, then expands each point into a four-vertex
 * quad that shares one position, tangent and colour.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class CrowdGenerator : MonoBehaviour
{
    public enum Mode {Rows, Mesh}

    [System.Serializable]
    class CrowdMesh {
        public Vector3[] m_vertices;
        public Vector4[] m_tangents;
        public Vector2[] m_tangentsXZ;
        public Vector2[] m_uvs;
        public int[]     m_imposterIDs;
        public Color[]   m_colours;
        public Color32[] m_colours32;

        public CrowdMesh(int count) {
            m_vertices    = new Vector3[count];
            m_tangentsXZ = new Vector2[count];
            m_imposterIDs = new int[count];
            m_colours32   = new Color32[count];
        }
    }

    [Header("Creation Mode")]
    public Mode          m_mode;
    public MeshFilter    m_distributionMesh;
    public float         m_rotation;
    public Light         m_directionalLight;
    public Material      m_imposterMaterial;
    public Material      m_lightmappingMaterial;

    /// <summary>
    /// CreateMeshes builds nothing unless this holds exactly four entries, one per direction.
    /// </summary>
    [HideInInspector][SerializeField] CrowdMesh[]  m_crowdMeshes;
    [HideInInspector][SerializeField] public bool  m_serialised;
    /// <summary>
    /// Indexed by the direction chosen in UpdateOnPreCull; null until CreateMeshes builds all four.
    /// </summary>
    MeshRenderer [] m_meshRenderers = null;
    /// <summary>
    /// Set by OnEnable and cleared by OnDisable, so the camera callbacks are added only once.
    /// </summary>
    bool            m_registered    = false;
    /// <summary>
    /// Set only after all four renderers exist; both camera callbacks index m_meshRenderers only
    /// while this is true.
    /// </summary>
    bool            m_active        = false;
    Transform       m_transform;
    MeshRenderer    m_lightmappingRenderer = null;

    /// <summary>
    /// Static, so it is shared by all instances; each instance adds its own SetVisible in Awake.
    /// </summary>
    static System.Action < CameraController.CameraType > onSetCameraType;

    const int k_maxImposters = 16383;

    [Header("Distribution")]
    public int           m_rows = 10;
    public float         m_rowLength = 30.0f;
    public float         m_rowSpacing = 3.0f;
    public float         m_density = 1.0f;
    public float         m_minSpacing = 0.5f;
    public bool          m_strictSpacing = true;
    public float         m_meshBorderAvoid = 0.5f;
    [Range(0.0f, 1.0f)]  public float      m_patchiness = 0.5f;
    public float         m_patchinessFrequency = 0.5f;
    public float         m_randomPositionOffset = 0.5f;
    [Header("Appearance")]
    [Range(0.0f, 10.0f)] public float      m_sizeMin = 2.0f;
    [Range(0.0f, 10.0f)] public float      m_sizeMax = 2.2f;
    public float         m_sizeFrequency = 0.8f;
    public float         m_colourVariationFrequency = 0.6f;
    public int           m_numImposters = 4;
    [Header("Random Seeds")]
    public int         m_randomSeedPosition = 1;
    public int         m_randomSeedColour = 1;
    bool               m_visible = true;
    
    void Awake() {
        m_transform    = transform;

        if(m_serialised==true) {
            CreateMeshes();

            if(m_imposterMaterial!=null) {
                Texture2D grasstex = (Texture2D)m_imposterMaterial.GetTexture("_MainTex");

                if(grasstex!=null) {
                    // A negative bias makes the sampler choose sharper mip levels for the imposter
                    // texture.
                    grasstex.mipMapBias = -1.5f;
                }
            }
        }

        // Removing before adding leaves a single subscription for this instance if Awake runs
        // again.
        onSetCameraType -= new System.Action<CameraController.CameraType>(SetVisible);
        onSetCameraType += new System.Action<CameraController.CameraType>(SetVisible);
    }

    void OnEnable()          
    {
        if(m_registered==true) {
           return;
        }

        Camera.onPreCull += UpdateOnPreCull;
        Camera.onPostRender += UpdateOnPostRender; 

        m_registered = true;
    }

    void OnDisable()          
    {
       Camera.onPreCull -= UpdateOnPreCull;
       Camera.onPostRender -= UpdateOnPostRender; 

       m_registered = false;
    }

    void UpdateOnPreCull(Camera cam)
    {
       // The lightmapping renderer stays hidden while any camera renders and is re-enabled in
       // UpdateOnPostRender.
       if(m_lightmappingRenderer != null) {
          m_lightmappingRenderer.enabled = false;
       }

       // The reflection camera leaves the direction renderers as they already are.
       if(cam==RealtimeReflection.m_realtimeReflectionCamera) {
          return;
       }

       if(m_active==true) { 
           // Both dots compare the view direction with the object's axes. A camera looking back
           // along the object's forward gives dotDir 1 and direction 1. One looking along the
           // object's right gives dotRight -1 and direction 2.
           float dotDir   = Vector3.Dot(m_transform.forward, -cam.transform.forward);
           float dotRight = Vector3.Dot(m_transform.right,   -cam.transform.forward);

           int direction = 0;

           if(Mathf.Abs(dotDir)>Mathf.Abs(dotRight)) {
              if(dotDir<0.0f) {
                 direction = 0;
              }
              else {
                 direction = 1;
              }
           }
           else {
              if(dotRight<0.0f) {
                 direction = 2;
              }
              else {
                 direction = 3;
              }
           }

           // Only the chosen renderer is enabled, and only while m_visible is true; the other
           // three are disabled for this camera.
           for(int i=0; i<4; i++) {
              if(m_meshRenderers[i]!=null) {
                  m_meshRenderers[i].enabled = (i==direction && m_visible==true);
              }
           }
       }
    }

    void UpdateOnPostRender(Camera cam)
    {
       if(m_lightmappingRenderer != null) {
          m_lightmappingRenderer.enabled = true;
       }

       if(cam==RealtimeReflection.m_realtimeReflectionCamera) {
          return;
       }

       if(m_active==true) {
           // All four renderers are re-enabled after each non-reflection camera has rendered.
           for(int i=0; i<4; i++) {
              if(m_meshRenderers[i]!=null) {
                  m_meshRenderers[i].enabled = true;
              }
           }
       }
    }

    /// <summary>
    /// Safe to call repeatedly, because it first destroys every previous renderer and child and
    /// then rebuilds from m_crowdMeshes.
    /// </summary>
    public void CreateMeshes()
    {
        // kill the current meshes
        if(m_meshRenderers!=null) {
            for(int i=m_meshRenderers.Length-1; i>=0; i--) {
                if(m_meshRenderers[i]!=null) {
                    // Destroy cannot be used in edit mode, so DestroyImmediate is used there.
                    if(Application.isPlaying) {
                        Destroy(m_meshRenderers[i].gameObject);
                    }
                    else {
                       GameObject.DestroyImmediate(m_meshRenderers[i].gameObject);
                    }
                }
            }
            m_meshRenderers = null;
            m_active = false;
        }
        if(m_lightmappingRenderer!=null) {
            if(Application.isPlaying) {
                Destroy(m_lightmappingRenderer.gameObject);
           }
           else {
                GameObject.DestroyImmediate(m_lightmappingRenderer.gameObject);
           }
           m_lightmappingRenderer = null;
        }

        // make sure everything previously generated has been killed
        if(m_transform.childCount>0) {
            // Iterating backwards keeps the remaining child indices valid while DestroyImmediate
            // removes children.
            for(int i=m_transform.childCount-1; i>=0; i--) {
                if(Application.isPlaying) {
                    Destroy(m_transform.GetChild(i).gameObject);
                }
                else {
                   GameObject.DestroyImmediate(m_transform.GetChild(i).gameObject);
                }
            }
        }

        if(m_crowdMeshes!=null && m_crowdMeshes.Length==4 && m_serialised==true) {
           
           // precalculate triangles and their normals
           int     numVerts = m_crowdMeshes[0].m_vertices.Length;
           // Normals and triangles depend only on the count, so all four meshes share them.
           Vector3[] normals = new Vector3[numVerts * 4];
          
           for (int v = 0; v < numVerts * 4; v++) {
              normals[v] = Vector3.up;
           }

           // Each point gets two triangles over its corners 0,1,2 and 2,1,3. For point 2, vertices
           // 8 to 11 give entries 12 to 17 = 8,9,10,10,9,11.
           int [] triangles = new int[numVerts * 6];
 
           for(int i=0; i<numVerts; i++) {
              triangles[i*6+0] = i*4+0;
              triangles[i*6+1] = i*4+1;
              triangles[i*6+2] = i*4+2;
              triangles[i*6+3] = i*4+2;
              triangles[i*6+4] = i*4+1;
              triangles[i*6+5] = i*4+3;
           }

           m_meshRenderers = new MeshRenderer[4];

           // create one mesh & renderer for each direction 
           for(int i=0; i<4; i++) {
               Vector3   [] vertices  = new Vector3[numVerts * 4];

               for (int v = 0; v < numVerts; v++) {
                   // All four corners share the point's position; only their UVs differ.
                   vertices[v * 4]     = vertices[v * 4 + 1] = vertices[v * 4 + 2] = vertices[v * 4 + 3] = m_crowdMeshes[i].m_vertices[v];
               }

               Vector4[] tangents     = new Vector4[numVerts * 4];

               for (int v = 0; v < numVerts; v++) {
                   // The XZ tangent becomes a Vector4 with zero y and w.
                   Vector4 tangent = new Vector4(m_crowdMeshes[i].m_tangentsXZ[v].x, 0.0f, m_crowdMeshes[i].m_tangentsXZ[v].y, 0.0f);
                   tangents[v * 4]     = tangents[v * 4 + 1] = tangents[v * 4 + 2] = tangents[v * 4 + 3] = tangent;
               }

               Vector2 [] uvs = new Vector2[numVerts * 4];

               for (int v = 0; v < numVerts; v++) {
                   Vector2 offset = Vector2.zero;

                   // An ID outside 0 to 3 keeps the zero offset, the same as ID 0. ID 2 gives the
                   // UVs (8,8), (8,9), (9,8) and (9,9).
                   switch (m_crowdMeshes[i].m_imposterIDs[v]) {
                   case 0: offset = new Vector2(0.0f, 0.0f); break;
                   case 1: offset = new Vector2(0.0f, 8.0f); break;
                   case 2: offset = new Vector2(8.0f, 8.0f); break;
                   case 3: offset = new Vector2(8.0f, 0.0f); break;
                   }

                   uvs[v * 4] = offset + new Vector2(0.0f, 0.0f);
                   uvs[v * 4 + 1] = offset + new Vector2(0.0f, 1.0f);
                   uvs[v * 4 + 2] = offset + new Vector2(1.0f, 0.0f);
                   uvs[v * 4 + 3] = offset + new Vector2(1.0f, 1.0f);
               }

               Color32 [] colors      = new Color32[numVerts * 4];

               for (int v = 0; v < numVerts; v++) {
                   colors[v * 4]     = colors[v * 4 + 1] = colors[v * 4 + 2] = colors[v * 4 + 3] = m_crowdMeshes[i].m_colours32[v];
               }

               Mesh mesh            = new Mesh();
               mesh.vertices        = vertices;
               mesh.normals         = normals;
               mesh.tangents        = tangents;
               mesh.triangles       = triangles;
               mesh.uv              = uvs;
               mesh.colors32        = colors;
               // Bounds must be recalculated because the vertices were assigned directly.
               mesh.RecalculateBounds();

               GameObject gameObject = new GameObject("CrowdMesh"+i);
               gameObject.transform.parent = base.transform;
               gameObject.transform.position = base.transform.position;
               gameObject.transform.rotation = base.transform.rotation;
               // DontSave keeps the generated objects out of the saved scene; Awake rebuilds them
               // from the serialised data.
               gameObject.hideFlags = HideFlags.DontSave;

               MeshFilter filter   = gameObject.AddComponent<MeshFilter>();
               filter.mesh         = mesh;
               m_meshRenderers[i]  = gameObject.AddComponent<MeshRenderer>();

               // The material is shared rather than instanced, and lighting, probes and shadows
               // are all switched off.
               m_meshRenderers[i].sharedMaterial           = m_imposterMaterial;
               m_meshRenderers[i].shadowCastingMode        = UnityEngine.Rendering.ShadowCastingMode.Off;
               m_meshRenderers[i].lightProbeUsage          = UnityEngine.Rendering.LightProbeUsage.Off;
               m_meshRenderers[i].reflectionProbeUsage     = UnityEngine.Rendering.ReflectionProbeUsage.Off;
               m_meshRenderers[i].receiveShadows              = false;  
           }

           // Set only on this path, so a failed rebuild leaves m_active false.
           m_active = true;
        }
    }

    /// <summary>
    /// The crowd is hidden from the pre-cull selection for the entireTrack camera type and shown
    /// for every other type.
    /// </summary>
    public void SetVisible(CameraController.CameraType cameraType) {
        m_visible = cameraType!=CameraController.CameraType.entireTrack;
    }

    public static void SetCameraTypeAll(CameraController.CameraType cameraType) {
        // Calls SetVisible on every instance that has run Awake.
        if(onSetCameraType!=null) {
            onSetCameraType(cameraType);
        }
    }
}
