// Stand-in for Unity (UnityEngine.SceneManagement): scenes by build index; their content comes from the host's builders.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// A loaded scene, known by its build index.
    /// </summary>
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public bool isLoaded => Engine.LoadedScenes.Contains(buildIndex);
        public bool IsValid() => buildIndex >= 0;
        public string name => "Scene" + buildIndex;
    }

    /// <summary>
    /// Loads and unloads scenes by build index.
    /// </summary>
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.ActiveSceneIndex };

        public static Scene GetSceneByBuildIndex(int buildIndex)
            => new Scene { buildIndex = Engine.LoadedScenes.Contains(buildIndex) ? buildIndex : -1 };

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Engine.ActiveSceneIndex = scene.buildIndex;
            return true;
        }

        public static int sceneCount => Engine.LoadedScenes.Count;

        public static void LoadScene(int buildIndex) => LoadScene(buildIndex, LoadSceneMode.Single);

        public static void LoadScene(int buildIndex, LoadSceneMode mode) => Engine.QueueLoad(buildIndex, mode, false);

        public static AsyncOperation LoadSceneAsync(int buildIndex) => LoadSceneAsync(buildIndex, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(int buildIndex, LoadSceneMode mode) => Engine.QueueLoad(buildIndex, mode, false);

        public static AsyncOperation UnloadSceneAsync(int buildIndex) => Engine.QueueLoad(buildIndex, LoadSceneMode.Additive, true);
    }
}
