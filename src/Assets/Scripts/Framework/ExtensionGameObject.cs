using UnityEngine;
using UnityEngine.UI;

namespace torveNia
{
    public static class ExtensionGameObject
    {
        public static void GrayUIImage(this GameObject go, bool gray, bool click)
        {
            Image image = go.GetComponent<Image>();
            image.material = gray ? Resources.Load<Material>("Shader/Gray") : null;
            image.raycastTarget = click;
        }
    }
}
