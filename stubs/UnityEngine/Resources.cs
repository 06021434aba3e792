// Stand-in for Unity's engine (UnityEngine.Resources, ResourceRequest): serves the assets a host
// has put in by path (Resources.Add, a stand-in call). A path nobody put gives null, except for
// art (textures, sprites, audio clips, materials, shaders, meshes), which gives a blank
// placeholder of the asked type, the same one each time. LoadAsync completes in the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> s_placeholders = new Dictionary<(string, Type), Object>();
        internal static readonly List<AsyncOperation> s_pending = new List<AsyncOperation>();

        /// <summary>
        /// Stand-in only: puts an asset at a path (as under a Resources folder, without extension).
        /// </summary>
        public static void Add(string path, Object asset)
        {
            s_assets[path] = asset;
        }

        public static Object Load(string path)
        {
            return s_assets.TryGetValue(path, out Object asset) && asset != null ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            if (Load(path) is T asset)
            {
                return asset;
            }
            if (!IsArt(typeof(T)))
            {
                return null;
            }
            if (!s_placeholders.TryGetValue((path, typeof(T)), out Object placeholder) || placeholder == null)
            {
                placeholder = (Object)Activator.CreateInstance(typeof(T), true);
                int slash = path.LastIndexOf('/');
                placeholder.name = slash < 0 ? path : path.Substring(slash + 1);
                s_placeholders[(path, typeof(T))] = placeholder;
            }
            return (T)placeholder;
        }

        static bool IsArt(Type type)
        {
            return typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite) || type == typeof(AudioClip)
                || type == typeof(Material) || type == typeof(Shader) || type == typeof(Mesh);
        }

        public static ResourceRequest LoadAsync(string path)
        {
            var request = new ResourceRequest(Load(path));
            s_pending.Add(request);
            return request;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest(Load<T>(path));
            s_pending.Add(request);
            return request;
        }

        /// <summary>
        /// Nothing is loaded that could be unloaded; done at once.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        readonly Object m_asset;

        internal ResourceRequest(Object asset)
        {
            m_asset = asset;
        }

        public Object asset
        {
            get { return m_asset; }
        }
    }

    public static partial class EngineHost
    {
        static partial void CompletePendingLoads()
        {
            AsyncOperation[] due = Resources.s_pending.ToArray();
            Resources.s_pending.Clear();
            foreach (AsyncOperation operation in due)
            {
                operation.Complete();
            }
        }
    }
}
