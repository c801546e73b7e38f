using System.Collections.Generic;
using UnityEngine;

namespace torveNia
{
    /// <summary>
    /// Process-wide pool of inactive GameObjects, one stack per name. It holds no lock, so call it
    /// only from Unity's main thread, as any Unity object access must be.
    /// </summary>
    public class ObjectPool
    {
        static readonly ObjectPool instance = new ObjectPool();

        readonly Dictionary<string, Stack<GameObject>> free = new Dictionary<string, Stack<GameObject>>();

        public static ObjectPool Instance
        {
            get { return instance; }
        }

        //先取回收的物体,没有则从预制体"Prefabs/name"创建
        public GameObject Spawn(string name)
        {
            Stack<GameObject> stack;
            if (free.TryGetValue(name, out stack))
            {
                while (stack.Count > 0)
                {
                    GameObject go = stack.Pop();
                    // Objects destroyed while pooled compare equal to null under Unity's
                    // overloaded ==, so they are popped and dropped until a live one turns up.
                    if (go != null)
                    {
                        go.SetActive(true);
                        return go;
                    }
                }
            }
            // If no prefab exists at "Prefabs/" + name, Resources.Load returns null and
            // Instantiate throws.
            GameObject made = Object.Instantiate(Resources.Load<GameObject>("Prefabs/" + name));
            // Renaming removes the "(Clone)" suffix, so the object's own name can be passed back
            // to Recovery as the pool key.
            made.name = name;
            made.SetActive(true);
            return made;
        }

        public void Recovery(string name, GameObject go)
        {
            go.SetActive(false);
            Stack<GameObject> stack;
            if (!free.TryGetValue(name, out stack))
            {
                stack = new Stack<GameObject>();
                free.Add(name, stack);
            }
            // Duplicates are not checked. Recovering the same object twice lets Spawn hand it out
            // twice.
            stack.Push(go);
        }
    }
}
