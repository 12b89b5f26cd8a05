// Stand-in for Unity's Resources: it reads what the game ships under src/Resources/ (copied beside the
// build). A text asset is a file; a prefab is `<path>.prefab.json` (see Prefabs.cs); an animator
// controller is a `<path>.controller` file, blank or listing its states (see Animation.cs); a ScriptableObject asset is
// `<path>.asset.json` (see Prefabs.LoadAsset); art that is not there (sprites, textures, audio clips,
// materials, fonts, meshes) loads as a blank placeholder; anything else missing loads as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        public string text { get; private set; } = "";
        public byte[] bytes { get; private set; } = new byte[0];
        internal static TextAsset FromFile(string file) => new TextAsset
        {
            name = Path.GetFileNameWithoutExtension(file),
            bytes = File.ReadAllBytes(file),
            text = File.ReadAllText(file),
        };
    }

    public static class Resources
    {
        /// <summary>The folder of the game's resources: src/Resources as copied beside the build.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        static readonly Type[] art = { typeof(Sprite), typeof(Texture), typeof(AudioClip), typeof(Material), typeof(Font), typeof(Mesh) };

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out var asset)) return asset;
            asset = Find(path, type);
            if (asset != null) asset.name ??= Path.GetFileName(path);
            loaded[(path, type)] = asset;
            return asset;
        }

        static Object Find(string path, Type type)
        {
            var file = Path.Combine(Root, path);
            if (type.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab.json"))
                return Prefabs.Load(file + ".prefab.json");
            if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(file + ".asset.json"))
                return Prefabs.LoadAsset(file + ".asset.json", type);
            if (type.IsAssignableFrom(typeof(RuntimeAnimatorController)) && File.Exists(file + ".controller"))
            {
                var controller = new RuntimeAnimatorController();
                foreach (var line in File.ReadAllLines(file + ".controller").Where(l => l.Trim() != ""))
                {
                    var text = line.Trim();
                    int cut = text.LastIndexOf(' ');
                    float length = 0f;
                    if (cut > 0 && float.TryParse(text.Substring(cut + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out length))
                        text = text.Substring(0, cut);
                    controller.states.Add((text, length));
                }
                return controller;
            }
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var dir = Path.GetDirectoryName(file);
                var match = Directory.Exists(dir)
                    ? Directory.GetFiles(dir, Path.GetFileName(file) + ".*").FirstOrDefault(f => !f.EndsWith(".prefab.json"))
                    : null;
                if (match != null) return TextAsset.FromFile(match);
            }
            var placeholder = art.FirstOrDefault(a => type.IsAssignableFrom(a) && type != typeof(Object));
            return placeholder == null ? null : (Object)Activator.CreateInstance(placeholder == typeof(Texture) ? typeof(Texture2D) : placeholder);
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>();
        public static void UnloadUnusedAssets() { }
    }
}
