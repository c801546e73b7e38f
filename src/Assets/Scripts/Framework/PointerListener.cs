using UnityEngine;
using UnityEngine.EventSystems;

namespace torveNia
{
    /// <summary>
    /// Forwards UI pointer events on this GameObject to one delegate per event kind. A null
    /// delegate means the event is ignored.
    /// </summary>
    public class PointerListener : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        public LuaFunction onClick;
        public LuaFunction onDown;
        public LuaFunction onMove;
        public LuaFunction onUp;

        /// <summary>
        /// The existing component is reused, so registering again replaces the delegate instead of
        /// stacking listeners.
        /// </summary>
        public static PointerListener Get(GameObject go)
        {
            PointerListener listener = go.GetComponent<PointerListener>();
            if (listener == null)
            {
                listener = go.AddComponent<PointerListener>();
            }
            return listener;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null)
            {
                onClick(gameObject);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (onDown != null)
            {
                onDown(gameObject);
            }
        }

        /// <summary>
        /// IDragHandler fires only once a drag has started from a press on this object, and then on
        /// every pointer move.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (onMove != null)
            {
                onMove(gameObject);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (onUp != null)
            {
                // Passes the object under the pointer at release, not this object. It is null when
                // the release is over nothing.
                onUp(eventData.pointerEnter);
            }
        }
    }
}
