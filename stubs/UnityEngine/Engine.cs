// Stand-in for Unity's player loop: the scene roots, the messages sent by reflection, coroutines, frames and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Called at the end of each frame with its length, after LateUpdate; DOTween and Spine advance here.</summary>
        public static event Action<float> FrameHooks;

        /// <summary>Raised by Reset so that the other stand-ins clear their static state.</summary>
        internal static event Action Resetting;

        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

        internal static double time;
        internal static float deltaTime;
        internal static int frameCount;

        /// <summary>Runs one frame: Start where due, Update, coroutines, LateUpdate, FrameHooks, then the pending Destroys.</summary>
        public static void RunFrame(float deltaTime)
        {
            // Unlike Unity's loop, a frame here sends no FixedUpdate, OnGUI or other timed message
            // besides Start, Update and LateUpdate, and it applies no time scale to the length
            // passed in.
            frameCount++;
            Engine.deltaTime = deltaTime;
            time += deltaTime;
            Input.BeginFrame();

            MonoBehaviour[] live = LiveBehaviours();
            foreach (MonoBehaviour b in live)
            {
                if (!b.started && IsRunning(b))
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.started && IsRunning(b))
                {
                    Send(b, "Update");
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && c.Ready(frameCount, time))
                {
                    Advance(c);
                }
            }
            foreach (MonoBehaviour b in live)
            {
                if (b.started && IsRunning(b))
                {
                    Send(b, "LateUpdate");
                }
            }
            if (FrameHooks != null)
            {
                FrameHooks(deltaTime);
            }
            DestroyPending();
            Input.EndFrame();
        }

        /// <summary>Host: the application quits; every live behaviour gets OnApplicationQuit, as in Unity.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour b in LiveBehaviours())
            {
                Send(b, "OnApplicationQuit");
            }
        }

        /// <summary>Destroys every scene object (with OnDisable/OnDestroy) and clears the stand-ins' static state.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray())
            {
                DestroyNow(root);
            }
            DestroyPending();
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            time = 0;
            deltaTime = 0;
            frameCount = 0;
            Input.Clear();
            Resources.Clear();
            EventSystems.EventSystem.current = null;
            if (Resetting != null)
            {
                Resetting();
            }
        }

        internal static void AddRoot(GameObject go)
        {
            if (RootIndex(go) < 0)
            {
                roots.Add(go);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            int i = RootIndex(go);
            if (i >= 0)
            {
                roots.RemoveAt(i);
            }
        }

        internal static int RootIndex(GameObject go)
        {
            for (int i = 0; i < roots.Count; i++)
            {
                if (ReferenceEquals(roots[i], go))
                {
                    return i;
                }
            }
            return -1;
        }

        internal static List<GameObject> Roots()
        {
            return new List<GameObject>(roots);
        }

        /// <summary>Every object in the scene, depth first from the roots in order.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            List<GameObject> all = new List<GameObject>();
            foreach (GameObject root in roots)
            {
                Collect(root.transform, all);
            }
            return all;
        }

        static void Collect(Transform t, List<GameObject> all)
        {
            all.Add(t.gameObject);
            foreach (Transform child in t.children)
            {
                Collect(child, all);
            }
        }

        internal static void RegisterBehaviour(MonoBehaviour b)
        {
            behaviours.Add(b);
        }

        static MonoBehaviour[] LiveBehaviours()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.ToArray();
        }

        static bool IsRunning(MonoBehaviour b)
        {
            return !b.destroyed && b.owner != null && b.awoken && b.enabledValue && b.owner.activeDelivered;
        }

        /// <summary>Tells the components of go and its children that their activity changed (Awake, OnEnable, OnDisable).</summary>
        internal static void Sync(GameObject go)
        {
            bool active = go.activeInHierarchy;
            if (active == go.activeDelivered)
            {
                return;
            }
            go.activeDelivered = active;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null)
                {
                    continue;
                }
                if (active)
                {
                    Wake(b);
                }
                else
                {
                    Sleep(b);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Sync(child.gameObject);
            }
        }

        static void Wake(MonoBehaviour b)
        {
            if (b.destroyed)
            {
                return;
            }
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabledValue && !b.enableDelivered && !b.destroyed && b.owner.activeInHierarchy)
            {
                b.enableDelivered = true;
                Send(b, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour b)
        {
            foreach (Coroutine c in b.coroutines.ToArray())
            {
                StopCoroutine(c);
            }
            if (b.enableDelivered)
            {
                b.enableDelivered = false;
                Send(b, "OnDisable");
            }
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && c.owner.activeDelivered)
            {
                Wake(b);
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            MonoBehaviour b = behaviour as MonoBehaviour;
            if (b == null || !b.awoken || b.destroyed || !b.owner.activeDelivered)
            {
                return;
            }
            if (b.enabledValue && !b.enableDelivered)
            {
                b.enableDelivered = true;
                Send(b, "OnEnable");
            }
            else if (!b.enabledValue && b.enableDelivered)
            {
                b.enableDelivered = false;
                Send(b, "OnDisable");
            }
        }

        /// <summary>Calls the parameterless method of that name, private or public, the most derived one, like Unity.</summary>
        internal static void Send(MonoBehaviour b, string message)
        {
            MethodInfo method = FindMessage(b.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                // Any message whose method returns an IEnumerator is run as a coroutine here,
                // Awake and Update included, whereas Unity allows Start to be a coroutine but
                // reports an error for Awake or Update.
                object result = method.Invoke(b, null);
                IEnumerator routine = result as IEnumerator;
                if (routine != null)
                {
                    StartCoroutine(b, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static MethodInfo FindMessage(Type type, string message)
        {
            string key = type.AssemblyQualifiedName + ":" + message;
            MethodInfo found;
            if (messages.TryGetValue(key, out found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, flags, null, Type.EmptyTypes, null);
                if (found != null)
                {
                    break;
                }
            }
            messages[key] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                throw new ArgumentNullException("routine");
            }
            if (!owner.owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine);
            owner.coroutines.Add(c);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            c.done = true;
            c.owner.coroutines.Remove(c);
            coroutines.Remove(c);
        }

        /// <summary>Runs the coroutine to its next wait.</summary>
        static void Advance(Coroutine c)
        {
            try
            {
                if (c.routine.MoveNext())
                {
                    c.Wait(c.routine.Current, frameCount, time);
                }
                else
                {
                    StopCoroutine(c);
                }
            }
            catch (Exception e)
            {
                StopCoroutine(c);
                Debug.LogException(e);
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            foreach (Object o in pendingDestroy)
            {
                if (ReferenceEquals(o, obj))
                {
                    return;
                }
            }
            pendingDestroy.Add(obj);
        }

        static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                Object obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                go.dying = true;
                Sync(go);
                SendDestroy(go);
                go.transform.Detach();
                MarkDestroyed(go);
                return;
            }
            Component component = obj as Component;
            if (component is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + component.name + "'.");
                return;
            }
            if (component != null)
            {
                MonoBehaviour b = component as MonoBehaviour;
                if (b != null)
                {
                    Sleep(b);
                    if (b.awoken)
                    {
                        Send(b, "OnDestroy");
                    }
                }
                component.owner.components.Remove(component);
                component.destroyed = true;
                return;
            }
            obj.destroyed = true;
        }

        static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && b.awoken && !b.destroyed)
                {
                    Send(b, "OnDestroy");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                SendDestroy(child.gameObject);
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Component c in go.components)
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null)
                {
                    foreach (Coroutine routine in b.coroutines.ToArray())
                    {
                        StopCoroutine(routine);
                    }
                }
                c.destroyed = true;
            }
            go.destroyed = true;
            foreach (Transform child in go.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }
    }
}
