// Stand-in for Unity's scene management: loading a scene makes it the active one, destroys every object
// not kept with DontDestroyOnLoad and raises sceneLoaded. Scene files are not there: a loaded scene
// starts empty but for what the game itself creates.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "Start", buildIndex = 0 };
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single) PlayerLoop.Unload();
            active = new Scene { name = sceneName, buildIndex = active.buildIndex + 1 };
            sceneLoaded?.Invoke(active, mode);
        }
    }
}
