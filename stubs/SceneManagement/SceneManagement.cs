/*
 * Stand-in for UnityEngine.SceneManagement. The add-on only imports the namespace
 * (FoodBreakdownUI.cs) and calls nothing in it, so it holds an empty SceneManager.
 */
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
