/*
 * Logs the scene name and then loads it through Unity's SceneManager, which by default replaces
 * the loaded scenes.
 */
using UnityEngine.SceneManagement;

namespace org.ElvoMex.Core.Internal
{
    public static class SceneLogger
    {
        public static void ChangeScene(string sceneName)
        {
            Log.Info("Change scene: " + sceneName);
            SceneManager.LoadScene(sceneName);
        }
    }
}
