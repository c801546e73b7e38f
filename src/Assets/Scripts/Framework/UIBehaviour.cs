using UnityEngine;

namespace torveNia
{
    /// <summary>
    /// Base for panels. Awake, Start and OnDestroy are not virtual, so subclasses override OnAwake
    /// and OnStart instead.
    /// </summary>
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

        /// <summary>
        /// A subclass that declares its own OnDestroy hides this one, and the panel would then stay
        /// registered in Panels.
        /// </summary>
        protected void OnDestroy()
        {
            // Unregisters the panel so Panels never returns or re-shows a destroyed one.
            Panels.Remove(this);
        }

        //再次调用会替换之前的回调
        public void AddClick(GameObject go, LuaFunction handler)
        {
            PointerListener.Get(go).onClick = handler;
        }

        public void AddPointerDown(GameObject go, LuaFunction handler)
        {
            PointerListener.Get(go).onDown = handler;
        }

        //按下后拖动时回调
        public void AddPointerMove(GameObject go, LuaFunction handler)
        {
            PointerListener.Get(go).onMove = handler;
        }

        //回调的参数是抬起时指针下的物体,不是go
        public void AddPointerUp(GameObject go, LuaFunction handler)
        {
            PointerListener.Get(go).onUp = handler;
        }
    }
}
