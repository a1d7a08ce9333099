// Stand-in for Unity's engine API: UnityEngine.SceneManagement (Scene, SceneManager). A scene is
// the root behaviour the host registered for its name (UnityHost.RegisterScene); LoadScene
// switches at the end of the current frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly string _name;

        internal Scene(string name)
        {
            _name = name;
        }

        public string name { get { return _name ?? string.Empty; } }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene(UnityHost._activeScene);
        }

        /// <summary>At the end of this frame: every root object not kept by DontDestroyOnLoad is destroyed and the scene's root created.</summary>
        public static void LoadScene(string sceneName)
        {
            UnityHost.QueueSceneLoad(sceneName);
        }
    }
}
