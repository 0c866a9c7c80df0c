// Stand-in for Unity: SceneManagement. The game has one scene (build index 0) holding no saved objects;
// LoadScene at the end of the frame destroys all but DontDestroyOnLoad objects and loads it again.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public int buildIndex { get; }
        internal Scene(int buildIndex) { this.buildIndex = buildIndex; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => new Scene(0);
        public static void LoadScene(int sceneBuildIndex) => Engine.reload = true;
        internal static void Loaded()
        {
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
                try { h(GetActiveScene(), LoadSceneMode.Single); }
                catch (System.Exception e) { Debug.LogException(e); }
        }
        internal static void Reset() => sceneLoaded = null;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
