// Stand-in for Unity's UnityEngine.SceneManagement: the game's files name the namespace and call none of its members;
// the empty SceneManager makes the namespace exist in the assembly.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
