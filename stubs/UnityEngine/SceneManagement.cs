// Stand-in for Unity (not Unity): the one scene the host starts.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }

        public string path { get; internal set; }

        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        private static Scene s_active;

        public static Scene GetActiveScene() => s_active;

        /// <summary>The host names the scene it starts.</summary>
        public static void SetStartScene(string name, string path) => s_active = new Scene { name = name, path = path };
    }
}
