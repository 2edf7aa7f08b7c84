// Stand-in for UnityEngine.SceneManagement: the active scene and LoadScene, which ends the current scene's objects.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;

        /// <summary>The live root objects of this scene (inactive ones included).</summary>
        public GameObject[] GetRootGameObjects()
        {
            string n = name;
            return GameObject.all.Where(g => !g.IsDead && g.transform.parent == null && g.scene.name == n).ToArray();
        }
    }

    public static class SceneManager
    {
        private static readonly List<string> loadedNames = new List<string>();
        private static Scene active = new Scene("", -1);

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>Ends the current scene (destroys every object not kept by DontDestroyOnLoad), makes the named
        /// scene active (build index: the order in which scene names were first loaded) and raises sceneLoaded.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadScene(string sceneName) => Load(sceneName);

        private static void Load(string sceneName)
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (!go.IsDead && go.transform.parent == null && !go.keepOnLoad) Object.Destroy(go);
            if (!loadedNames.Contains(sceneName)) loadedNames.Add(sceneName);
            active = new Scene(sceneName, loadedNames.IndexOf(sceneName));
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }
    }
}
