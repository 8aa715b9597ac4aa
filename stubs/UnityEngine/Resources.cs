// Stand-in for Unity (UnityEngine): loads the game's data from src/Resources (copied beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Resources.Load: a TextAsset for a .json or .txt file; a ScriptableObject for "name.asset.json".
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static string root;

        /// <summary>Where the data lies; the host may point it elsewhere (Engine.ResourcesRoot).</summary>
        internal static string Root
        {
            set => root = value;
            get
            {
                if (root != null) return root;
                string candidate = Path.Combine(AppContext.BaseDirectory, "Resources");
                for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null && !Directory.Exists(candidate); d = d.Parent)
                    candidate = Path.Combine(d.FullName, "src", "Resources");
                return root = candidate;
            }
        }

        internal static void ClearCache() => cache.Clear();

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            string key = path + "|" + type.FullName;
            if (cache.TryGetValue(key, out Object cached) && cached) return cached;
            string asset = Path.Combine(Root, path + ".asset.json");
            Object loaded = null;
            if (File.Exists(asset) && !typeof(TextAsset).IsAssignableFrom(type)) loaded = Serialization.LoadAsset(asset, type);
            else
            {
                string file = new[] { ".json", ".txt", ".bytes", "" }.Select(ext => Path.Combine(Root, path + ext)).FirstOrDefault(File.Exists);
                if (file != null && type.IsAssignableFrom(typeof(TextAsset))) loaded = new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
            }
            if (loaded != null) cache[key] = loaded;
            return loaded;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*.asset.json").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load<T>(Path.Combine(path, Path.GetFileName(f).Replace(".asset.json", ""))))
                .Where(a => a != null).ToArray();
        }
    }

    /// <summary>A text file from Resources.</summary>
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }

    /// <summary>A data asset; CreateInstance makes one in code.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialization.FillDefaults(so, 0);
            Engine.CallAsset(so, "Awake");
            Engine.CallAsset(so, "OnEnable");
            return so;
        }
    }

    /// <summary>JSON of serializable objects by Unity's rules: public and [SerializeField] fields.</summary>
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)Serialization.FromJson(json, typeof(T));
        public static object FromJson(string json, Type type) => Serialization.FromJson(json, type);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => Serialization.Overwrite(json, objectToOverwrite);
        public static string ToJson(object obj) => Serialization.ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => Serialization.ToJson(obj, prettyPrint);
    }
}
