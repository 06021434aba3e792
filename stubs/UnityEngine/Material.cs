// Stand-in for Unity's engine (UnityEngine.Material, Shader): materials hold the shader and the
// property values and keywords set on them (by name or by Shader.PropertyToID id); shaders hold
// their name, and the global values and keywords set on Shader. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material : Object
    {
        Shader m_shader;
        Dictionary<int, float> m_floats = new Dictionary<int, float>();
        Dictionary<int, Vector4> m_vectors = new Dictionary<int, Vector4>();
        Dictionary<int, Texture> m_textures = new Dictionary<int, Texture>();
        HashSet<string> m_keywords = new HashSet<string>();

        /// <summary>
        /// A blank material, as Resources hands out for art nobody put.
        /// </summary>
        Material()
        {
        }

        public Material(Shader shader)
        {
            m_shader = shader;
        }

        public Material(Material source)
        {
            m_shader = source.m_shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader
        {
            get { return m_shader; }
            set { m_shader = value; }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_floats = new Dictionary<int, float>(mat.m_floats);
            m_vectors = new Dictionary<int, Vector4>(mat.m_vectors);
            m_textures = new Dictionary<int, Texture>(mat.m_textures);
            m_keywords = new HashSet<string>(mat.m_keywords);
        }

        internal override Object CloneObject()
        {
            var copy = (Material)base.CloneObject();
            copy.CopyPropertiesFromMaterial(this);
            return copy;
        }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_floats[nameID] = value; }
        /// <summary>
        /// An unset property, or a name the shader lacks, gives 0 here (Vector4.zero or null in the
        /// getters below), whereas Unity starts a material from its shader's default values.
        /// </summary>
        public float GetFloat(string name) { return m_floats.TryGetValue(Shader.PropertyToID(name), out float value) ? value : 0f; }

        public void SetColor(string name, Color value) { m_vectors[Shader.PropertyToID(name)] = value; }
        public Color GetColor(string name) { return GetVector(name); }

        public void SetVector(string name, Vector4 value) { m_vectors[Shader.PropertyToID(name)] = value; }
        public Vector4 GetVector(string name) { return m_vectors.TryGetValue(Shader.PropertyToID(name), out Vector4 value) ? value : Vector4.zero; }

        public void SetTexture(string name, Texture value) { m_textures[Shader.PropertyToID(name)] = value; }
        public Texture GetTexture(string name) { return m_textures.TryGetValue(Shader.PropertyToID(name), out Texture value) ? value : null; }

        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> s_propertyIds = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<int, float> s_globalFloats = new Dictionary<int, float>();
        static readonly Dictionary<int, Vector4> s_globalVectors = new Dictionary<int, Vector4>();
        static readonly Dictionary<int, Texture> s_globalTextures = new Dictionary<int, Texture>();
        static readonly HashSet<string> s_globalKeywords = new HashSet<string>();

        Shader()
        {
        }

        /// <summary>
        /// The shader of that name; the same object for the same name.
        /// </summary>
        public static Shader Find(string name)
        {
            // Any name yields a shader in this stub, while Unity returns null for a shader it
            // cannot find.
            if (!s_shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader { name = name };
                s_shaders[name] = shader;
            }
            return shader;
        }

        /// <summary>
        /// A number for a property name, the same for the same name.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!s_propertyIds.TryGetValue(name, out int id))
            {
                id = s_propertyIds.Count + 1;
                s_propertyIds[name] = id;
            }
            return id;
        }

        public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { s_globalFloats[nameID] = value; }
        public static void SetGlobalColor(string name, Color value) { s_globalVectors[PropertyToID(name)] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { s_globalVectors[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(string name, Texture value) { s_globalTextures[PropertyToID(name)] = value; }
        public static void EnableKeyword(string keyword) { s_globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_globalKeywords.Remove(keyword); }
    }
}
