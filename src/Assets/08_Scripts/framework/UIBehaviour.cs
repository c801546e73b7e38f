// The framework's panel base: OnAwake/OnStart, and pointer handlers joined to the objects' pointer events.
using UnityEngine;

namespace torveNia
{
    public class UIBehaviour : MonoBehaviour
    {
        protected void Awake()
        {
            OnAwake();
        }

        protected void Start()
        {
            OnStart();
        }

        public virtual void OnAwake()
        {
        }

        public virtual void OnStart()
        {
        }

        protected void OnDestroy()
        {
            Panels.Remove(this);
        }

        /// <summary>go's click calls handler(go); a later call replaces the handler.</summary>
        public void AddClick(GameObject go, LuaFunction handler)
        {
            PointerListener.Get(go).onClick = handler;
        }

        /// <summary>A press on go calls handler(go).</summary>
        public void AddPointerDown(GameObject go, LuaFunction handler)
        {
            PointerListener.Get(go).onDown = handler;
        }

        /// <summary>Each move of the pointer pressed on go calls handler(go).</summary>
        public void AddPointerMove(GameObject go, LuaFunction handler)
        {
            PointerListener.Get(go).onMove = handler;
        }

        /// <summary>The release of the pointer pressed on go calls handler with the object under the pointer.</summary>
        public void AddPointerUp(GameObject go, LuaFunction handler)
        {
            PointerListener.Get(go).onUp = handler;
        }
    }
}
