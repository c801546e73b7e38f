// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (coroutines; messages are sent by Engine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        /// <summary>
        /// This hands the call to GameObject.GetComponent, which adds a missing concrete T; Unity
        /// returns null instead.
        /// </summary>
        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        /// <summary>Called when GetComponent adds the component because the object lacked it.</summary>
        internal virtual void OnAddedOnDemand()
        {
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                Engine.EnabledChanged(this);
            }
        }

        /// <summary>
        /// This is internal here, while Unity makes isActiveAndEnabled public.
        /// </summary>
        internal bool isActiveAndEnabled
        {
            get { return enabledValue && !destroyed && owner.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableDelivered;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public MonoBehaviour()
        {
            Engine.RegisterBehaviour(this);
        }

        /// <summary>Runs the routine up to its first yield now, then on with the frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
