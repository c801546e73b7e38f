// Stand-in for UnityEngine.EventSystems: pointer event data, the handler interfaces, and Pointer, through which the host sends pointer events.
using System;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public Vector2 pressPosition { get; set; }

        /// <summary>The object under the pointer.</summary>
        public GameObject pointerEnter { get; set; }
    }

    public struct RaycastResult
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    /// <summary>
    /// Host: sends one pointer event to target, like Unity's event system: to the enabled components of target that handle
    /// it, else of its nearest ancestor that has one. An inactive target gets nothing, nor does a press or click on a graphic
    /// that is no raycast target (Unity's raycast skips it). Returns whether a handler was found.
    /// </summary>
    public static class Pointer
    {
        public static bool Down(GameObject target, Vector2 screenPos)
        {
            return Send<IPointerDownHandler>(Hit(target), screenPos, null, (h, e) => h.OnPointerDown(e));
        }

        public static bool Move(GameObject target, Vector2 screenPos)
        {
            return Send<IDragHandler>(target, screenPos, null, (h, e) => h.OnDrag(e));
        }

        public static bool Up(GameObject target, Vector2 screenPos, GameObject underPointer)
        {
            return Send<IPointerUpHandler>(target, screenPos, underPointer, (h, e) => h.OnPointerUp(e));
        }

        public static bool Click(GameObject target, Vector2 screenPos)
        {
            return Send<IPointerClickHandler>(Hit(target), screenPos, null, (h, e) => h.OnPointerClick(e));
        }

        static GameObject Hit(GameObject target)
        {
            if (target != null && Array.Exists(target.GetComponents<UnityEngine.UI.Graphic>(), g => !g.raycastTarget))
            {
                return null;
            }
            return target;
        }

        static bool Send<T>(GameObject target, Vector2 screenPos, GameObject underPointer, Action<T, PointerEventData> call)
        {
            Input.SetPosition(screenPos);
            PointerEventData data = new PointerEventData(EventSystem.current);
            data.position = screenPos;
            data.pointerEnter = underPointer != null ? underPointer : target;
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                bool found = false;
                foreach (Component c in t.gameObject.GetComponents<Component>())
                {
                    Behaviour b = c as Behaviour;
                    if (!(c is T) || (b != null && !b.isActiveAndEnabled))
                    {
                        continue;
                    }
                    found = true;
                    try
                    {
                        call((T)(object)c, data);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                if (found)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
