using System;
using UnityEngine;

namespace torveNia
{
    /// <summary>
    /// Fills the sibling "Container" with count items, reusing its children by position.
    /// </summary>
    public class ScrCtrl : MonoBehaviour
    {
        //条目为Container(本物体的兄弟节点)的子物体,不够时用prefab创建,以下标命名
        //多出count的条目隐藏
        public void StartScrollView(GameObject prefab, int count, Action<GameObject, int> fill)
        {
            // Needs a sibling named "Container". Without one, content is null and the loop throws.
            Transform content = transform.parent.Find("Container");
            for (int i = 0; i < count; i++)
            {
                GameObject item;
                if (i < content.childCount)
                {
                    item = content.GetChild(i).gameObject;
                }
                else
                {
                    item = Instantiate(prefab);
                    item.transform.SetParent(content);
                    item.transform.localScale = Vector3.one;
                }
                // fill runs after this rename, so the fill callback may rename the item again, as
                // SetFumoItem does.
                item.name = i.ToString();
                item.SetActive(true);
                fill(item, i);
            }
            // Surplus children are hidden, not destroyed, so a later call with a larger count
            // reuses them.
            for (int i = count; i < content.childCount; i++)
            {
                content.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
}
