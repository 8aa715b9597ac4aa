// Stand-in for Unity (the host engine): scene loading by build index.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        private static readonly List<(int index, LoadSceneMode mode, bool unload, AsyncOperation op)> pendingLoads
            = new List<(int, LoadSceneMode, bool, AsyncOperation)>();

        internal static AsyncOperation QueueLoad(int index, LoadSceneMode mode, bool unload)
        {
            AsyncOperation op = new AsyncOperation();
            pendingLoads.Add((index, mode, unload, op));
            return op;
        }

        /// <summary>
        /// All queued loads and unloads finish within this one call, in queue order, whereas Unity
        /// spreads an async load over frames; loads that a builder queues meanwhile wait for the
        /// next call.
        /// </summary>
        private static void ProcessSceneLoads()
        {
            List<(int index, LoadSceneMode mode, bool unload, AsyncOperation op)> batch = pendingLoads.ToList();
            pendingLoads.Clear();
            foreach ((int index, LoadSceneMode mode, bool unload, AsyncOperation op) load in batch)
            {
                if (load.unload) UnloadScene(load.index);
                else LoadScene(load.index, load.mode);
                load.op.Complete();
            }
        }

        /// <summary>A single load destroys what the loaded scenes hold (not DontDestroyOnLoad objects); an additive one keeps them.</summary>
        internal static void LoadScene(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Live().Where(g => g.transform.parent == null && g.scene != DontDestroyScene).ToList()) DestroyNow(go);
                LoadedScenes.Clear();
                Time.levelLoadTime = Time.time;
            }
            LoadedScenes.Add(index);
            int previous = ActiveSceneIndex;
            ActiveSceneIndex = index;
            if (sceneBuilders.TryGetValue(index, out Action builder)) builder();
            if (mode == LoadSceneMode.Additive) ActiveSceneIndex = previous;
        }

        private static void UnloadScene(int index)
        {
            foreach (GameObject go in Live().Where(g => g.transform.parent == null && g.scene == index).ToList()) DestroyNow(go);
            LoadedScenes.Remove(index);
            if (ActiveSceneIndex == index && LoadedScenes.Count > 0) ActiveSceneIndex = LoadedScenes[0];
        }
    }
}
