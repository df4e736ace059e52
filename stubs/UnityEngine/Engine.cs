// A stand-in for Unity's engine: preferences, the application, JSON, scenes and the host's hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept only in memory for the run, unlike Unity's PlayerPrefs, which persist between runs.
        /// </summary>
        static readonly Dictionary<string, string> values = new Dictionary<string, string> ();

        public static void SetString (string key, string value) => values[key] = value;
        public static string GetString (string key) => values.GetValueOrDefault (key, "");
    }

    public static class Application
    {
        public static string persistentDataPath = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.LocalApplicationData), "Game");

        public static void Quit () => Environment.Exit (0);
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static string ToJson (object obj) => JsonSerializer.Serialize (obj, obj.GetType (), options);
        public static T FromJson<T> (string json) => JsonSerializer.Deserialize<T> (json, options);
    }

    // The host's hooks: the scenes it builds in code, the frames it runs, and an inactive holder
    // for prefabs, which are assets and not live objects.
    public static class Host
    {
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action> ();
        public static GameObject prefabs;

        public static void Register (string scene, Action build) => scenes[scene] = build;
        public static void Frame () => MonoBehaviour.Frame ();
        public static IEnumerable<T> Live<T> () => GameObject.all.Where (o => o.activeInHierarchy).SelectMany (o => o.components.OfType<T> ());
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// The new scene is built at once here, while Unity completes LoadScene in the next frame.
        /// </summary>
        public static void LoadScene (string sceneName) {
            foreach (GameObject root in GameObject.all.Where (o => o.transform.parent == null).ToArray ()) {
                Object.Destroy (root);
            }
            Host.prefabs = new GameObject ("Prefabs");
            Host.prefabs.SetActive (false);
            Host.scenes[sceneName] ();
        }
    }
}
