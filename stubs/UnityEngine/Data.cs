// Stand-in for the Unity engine (no Unity here): resources read from the Resources folder beside
// the program, JsonUtility on Newtonsoft.Json, scene loading, and the UI and EventSystems
// namespaces that src/ imports without using.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public sealed class TextAsset : Object
    {
        internal TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public static class Resources
    {
        /// <summary>
        /// The file at path, without its extension, under Resources; null when there is none.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : new TextAsset(File.ReadAllText(file)) as T;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public sealed class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// A load takes this long in game time, so a loading scene shows meanwhile.
        /// </summary>
        private const double _loadTime = 1.0;
        private static double _loadAt;
        private static int _pendingIndex;
        private static AsyncOperation _pending;

        /// <summary>
        /// Raised with the build index of a scene as it loads, so that the code that builds that
        /// scene's objects can run.
        /// </summary>
        public static event Action<int> sceneLoaded;

        /// <summary>
        /// On the first frame after the load time the current scene's objects go and the scene of
        /// that build index loads.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            _loadAt = Time.now + _loadTime;
            _pendingIndex = sceneBuildIndex;
            _pending = new AsyncOperation();
            return _pending;
        }

        internal static void LoadPending()
        {
            if (_pending == null || Time.now < _loadAt) return;
            AsyncOperation operation = _pending;
            _pending = null;
            EngineLoop.ClearScene();
            sceneLoaded?.Invoke(_pendingIndex);
            operation.isDone = true;
        }

        internal static void Reset()
        {
            _pending = null;
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine.UI
{
    internal class Graphic
    {
    }
}

namespace UnityEngine.EventSystems
{
    internal class EventSystem
    {
    }
}
