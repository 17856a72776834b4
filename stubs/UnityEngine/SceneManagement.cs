// Stand-in for UnityEngine.SceneManagement: a scene loads at the end of the frame (see Engine).
namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    public static void LoadScene(string sceneName) => Engine.Load(sceneName);
}
