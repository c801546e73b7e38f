// Stand-in for UnityEngine.Resources and its assets: TextAsset, Sprite, Material, AudioClip, Mesh, and prefabs from .view files.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>The TextAsset at path if there is one, else the prefab.</summary>
        public static Object Load(string path)
        {
            Object text = Load(path, typeof(TextAsset));
            return text != null ? text : Load(path, typeof(GameObject));
        }

        static Object Load(string path, Type type)
        {
            string key = type.FullName + ":" + path;
            Object asset;
            if (cache.TryGetValue(key, out asset) && asset)
            {
                return asset;
            }
            asset = Make(path, type);
            if (asset != null)
            {
                cache[key] = asset;
            }
            return asset;
        }

        static Object Make(string path, Type type)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path);
            string last = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(TextAsset))
            {
                // Only .json and .txt files become a TextAsset here, while Unity also takes others
                // such as .xml, .csv and .bytes.
                foreach (string extension in new[] { ".json", ".txt" })
                {
                    if (File.Exists(file + extension))
                    {
                        TextAsset text = new TextAsset(File.ReadAllText(file + extension));
                        text.name = last;
                        return text;
                    }
                }
                return null;
            }
            if (type == typeof(GameObject))
            {
                return Prefab(file + ".view", last);
            }
            Object blank = null;
            if (type == typeof(Sprite))
            {
                blank = new Sprite();
            }
            else if (type == typeof(Material))
            {
                blank = new Material();
            }
            else if (type == typeof(AudioClip))
            {
                blank = new AudioClip();
            }
            if (blank != null)
            {
                blank.name = last;
            }
            // Unlike Unity, which gives null when no asset is at the path, a Sprite, Material or
            // AudioClip comes back blank for any path; any other type, Mesh included, gives null.
            return blank;
        }

        /// <summary>A prefab out of the scene named name; its view file, if any, lists one child path a line (a line "tag=T" tags the prefab, a line "hide=PATH" holds that node hidden).</summary>
        static GameObject Prefab(string viewFile, string name)
        {
            // A prefab is made for any path, with or without its view file, where Unity would give
            // null.
            GameObject root = new GameObject(name, true, false);
            if (File.Exists(viewFile))
            {
                foreach (string line in File.ReadAllLines(viewFile))
                {
                    string childPath = line.Trim();
                    if (childPath.StartsWith("tag="))
                    {
                        root.tag = childPath.Substring(4);
                    }
                    else if (childPath.StartsWith("hide="))
                    {
                        root.transform.Find(childPath.Substring(5)).gameObject.SetActive(false);
                    }
                    else if (childPath.Length > 0)
                    {
                        root.transform.Find(childPath);
                    }
                }
            }
            return root;
        }

        internal static void Clear()
        {
            cache.Clear();
        }
    }

    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset(string text)
        {
            content = text;
        }

        public string text
        {
            get { return content; }
        }
    }

    /// <summary>A blank picture: only its name is known.</summary>
    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }
    }

    public class Material : Object
    {
        internal Material()
        {
        }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip()
        {
        }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; }

        public int[] triangles { get; set; }
    }
}
