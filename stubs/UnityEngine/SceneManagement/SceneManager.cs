// Stands in for UnityEngine.SceneManagement: SceneManager (active scene name, LoadScene) and Scene.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene _active = new Scene { name = "" };

        public static Scene GetActiveScene() => _active;

        // Makes `sceneName` the active scene and destroys the objects not kept by DontDestroyOnLoad;
        // the host then builds the new scene's objects with SceneLoader.
        public static void LoadScene(string sceneName)
        {
            foreach (var go in EngineLoop._gameObjects.Where(go => go.transform.parent == null && !go._keepOnLoad).ToArray())
            {
                EngineLoop.DestroyNow(go);
            }

            _active = new Scene { name = sceneName };
        }
    }
}
