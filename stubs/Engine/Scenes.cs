// Stand-in of the Unity engine: scenes (SceneManager, Scene, SceneUtility); the host builds each scene in sceneLoaded.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCountInBuildSettings => Engine.ScenesInBuild.Count;
        public static Scene GetActiveScene() => Engine.ActiveScene;

        // Takes effect at the end of the frame: scene objects go, DontDestroyOnLoad ones stay.
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void ClearHandlers() => sceneLoaded = null;
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) =>
            buildIndex >= 0 && buildIndex < Engine.ScenesInBuild.Count ? $"Assets/Scenes/{Engine.ScenesInBuild[buildIndex]}.unity" : "";
    }
}
