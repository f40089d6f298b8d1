// Stand-in for the Unity engine: Application, Debug and scene loading.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "unity-standin");
        static RuntimePlatform runtimePlatform = RuntimePlatform.Android;

        // Engine.Reset puts back what the scripts, the host or a test changed here.
        static Application()
        {
            Engine.OnReset += () =>
            {
                runtimePlatform = RuntimePlatform.Android;
                targetFrameRate = -1; quitRequested = false;
                openedURLs.Clear();
            };
        }

        /// <summary>The folder for saves and settings; the host and each test set it (through Engine.Reset).</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            internal set => dataPath = value;
        }
        /// <summary>Android unless the host or a test sets another with SetPlatform.</summary>
        public static RuntimePlatform platform => runtimePlatform;
        public static void SetPlatform(RuntimePlatform p) => runtimePlatform = p;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Whether Quit was called.</summary>
        public static bool quitRequested { get; internal set; }
        /// <summary>Every URL that OpenURL was asked to open, in order.</summary>
        public static readonly List<string> openedURLs = new List<string>();

        public static void LoadLevel(int index) => SceneManager.LoadScene(index);
        public static void LoadLevel(string name) => SceneManager.LoadScene(name);
        public static void Quit() => quitRequested = true;
        public static void OpenURL(string url) => openedURLs.Add(url);
        public static AsyncOperation LoadLevelAdditiveAsync(int index) => SceneManager.LoadAdditive(index);
    }

    public static class Debug
    {
        public static bool quiet = true;
        /// <summary>Every message logged since the last Reset, in order (stand-in's own).</summary>
        public static readonly List<string> logged = new List<string>();
        static Debug() { Engine.OnReset += logged.Clear; }
        public static void Log(object message) { logged.Add(message?.ToString()); if (!quiet) Console.WriteLine(message); }
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Log("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Log("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Log("Exception: " + e);
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float d) { }
        public static void DrawRay(Vector3 a, Vector3 d) { }
        public static void DrawRay(Vector3 a, Vector3 d, Color c) { }
        public static void DrawRay(Vector3 a, Vector3 d, Color c, float t) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
        public override string ToString() => buildIndex >= 0 ? buildIndex + " (" + name + ")" : name;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        /// <summary>The scenes of the build, by index; a name not listed loads with index -1.</summary>
        public static string[] buildScenes = new string[0];
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        internal static void Reset() { sceneLoaded = null; }
        static string SceneName(int i) => i >= 0 && i < buildScenes.Length ? buildScenes[i] : "Scene" + i;

        public static void LoadScene(int index) => Engine.RequestScene(new Scene { buildIndex = index, name = SceneName(index) });
        public static void LoadScene(string name) => Engine.RequestScene(new Scene { buildIndex = Array.IndexOf(buildScenes, name), name = name });
        public static void LoadScene(int index, LoadSceneMode mode) => LoadScene(index);
        public static void LoadScene(string name, LoadSceneMode mode) => LoadScene(name);
        public static AsyncOperation LoadSceneAsync(int index) { LoadScene(index); return new AsyncOperation { isDone = true }; }
        public static AsyncOperation LoadSceneAsync(string name) { LoadScene(name); return new AsyncOperation { isDone = true }; }

        // An additive load is recorded and announced; it ends no object and leaves the active scene.
        internal static AsyncOperation LoadAdditive(int index)
        {
            var s = new Scene { buildIndex = index, name = SceneName(index) };
            Engine.SceneLoads.Add(s);
            sceneLoaded?.Invoke(s, LoadSceneMode.Additive);
            return new AsyncOperation { isDone = true };
        }

        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Single);
    }
}
