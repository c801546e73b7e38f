// The framework's pool: reuses the objects of the small prefabs that come and go (hit numbers, tips).
using System.Collections.Generic;
using UnityEngine;

namespace torveNia
{
    public class ObjectPool
    {
        static readonly ObjectPool instance = new ObjectPool();

        readonly Dictionary<string, Stack<GameObject>> free = new Dictionary<string, Stack<GameObject>>();

        public static ObjectPool Instance
        {
            get { return instance; }
        }

        /// <summary>A recovered object of that name, shown again, or a new one from the prefab "Prefabs/name".</summary>
        public GameObject Spawn(string name)
        {
            Stack<GameObject> stack;
            if (free.TryGetValue(name, out stack))
            {
                while (stack.Count > 0)
                {
                    GameObject go = stack.Pop();
                    if (go != null)
                    {
                        go.SetActive(true);
                        return go;
                    }
                }
            }
            GameObject made = Object.Instantiate(Resources.Load<GameObject>("Prefabs/" + name));
            made.name = name;
            made.SetActive(true);
            return made;
        }

        /// <summary>Hides the object and keeps it for the next Spawn of that name.</summary>
        public void Recovery(string name, GameObject go)
        {
            go.SetActive(false);
            Stack<GameObject> stack;
            if (!free.TryGetValue(name, out stack))
            {
                stack = new Stack<GameObject>();
                free.Add(name, stack);
            }
            stack.Push(go);
        }
    }
}
