// Stand-in for UnityEngine.SceneManagement: scenes are not written; the engine builds a scene from
// its name when the load completes at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { EngineLoop.RequestScene(sceneName); }

        public static Scene GetActiveScene() { return new Scene { name = EngineLoop.currentScene }; }
    }
}
