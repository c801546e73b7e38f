// Stand-in for UnityEngine.UI: the UI components keep the values set on them; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public bool raycastTarget { get; set; } = true;

        public Material material { get; set; }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }

        public float fillAmount { get; set; } = 1;

        internal override void OnAddedOnDemand()
        {
            sprite = new Sprite();
            sprite.name = owner.name;
        }
    }

    public class Outline : MonoBehaviour
    {
    }

    public class Button : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Slider : MonoBehaviour
    {
        public float value { get; set; }
    }

    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition { get; set; }
    }

    public class GraphicRaycaster : MonoBehaviour
    {
        /// <summary>The stand-in draws no graphic, so a ray meets none: nothing is added. Pointer events come from the host (EventSystems.Pointer).</summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
        }
    }
}
