using UnityEngine.SceneManagement;

namespace TromboneChampAccessibility
{
    /// <summary>
    /// The game's scene names the mod needs, named once here, and tests against the active scene.
    /// </summary>
    public static class SceneHelper
    {
        /// <summary>The home (main menu) scene.</summary>
        public const string HomeScene = "home";

        /// <summary>The scene the game shows while it switches language.</summary>
        public const string LanguageChangeScene = "languagechange";

        public static bool IsHome => IsActive(HomeScene);

        public static bool IsLanguageChange => IsActive(LanguageChangeScene);

        static bool IsActive(string sceneName)
        {
            return SceneManager.GetActiveScene().name == sceneName;
        }
    }
}
