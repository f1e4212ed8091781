// Stand-in for Unity's UnityEngine.SceneManagement: scenes are builders registered with EngineHost.RegisterScene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int buildIndex, string name)
        {
            this.buildIndex = buildIndex;
            this.name = name;
        }

        public int buildIndex { get; }
        public string name { get; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// Until a scene is loaded, the active scene here has build index -1 and a null name; in a
        /// running Unity player a scene is always loaded.
        /// </summary>
        internal static Scene active = new Scene(-1, null);

        public static Scene GetActiveScene()
        {
            return active;
        }

        // The swap happens at the end of the current frame.
        public static void LoadScene(int sceneBuildIndex)
        {
            if (!EngineHost.RequestScene(sceneBuildIndex, null))
            {
                Debug.LogError("Scene with build index: " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
            }
        }

        public static void LoadScene(string sceneName)
        {
            if (!EngineHost.RequestScene(int.MinValue, sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            }
        }
    }
}
