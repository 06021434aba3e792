using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Loads assets from Resources by path.
/// </summary>
public static class ResourceManager
{
    public static T LoadResource<T>(string path) where T : UnityEngine.Object
    {
        return Resources.Load<T>(path);
    }

    /// <summary>
    /// A coroutine that loads the asset in the background and hands it, or null, to onLoaded.
    /// With logErrors, a path that gives nothing is logged.
    /// </summary>
    public static IEnumerator LoadResourceAsync<T>(string path, bool logErrors, Action<T> onLoaded) where T : UnityEngine.Object
    {
        ResourceRequest request = Resources.LoadAsync<T>(path);
        yield return request;
        T asset = request.asset as T;
        if (asset == null && logErrors)
        {
            Debug.LogError("[ResourceManager] - Nothing to load at " + path);
        }
        onLoaded(asset);
    }
}
