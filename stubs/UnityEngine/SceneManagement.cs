// Stand-in for Unity's UnityEngine.SceneManagement.SceneManager: the load runs at the start of the next Player.Frame().
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Player.RequestLoad(sceneName); }
    }
}
