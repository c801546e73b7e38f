// The framework's scroll list: fills a list with one copy of an item prefab per entry.
using System;
using UnityEngine;

namespace torveNia
{
    public class ScrCtrl : MonoBehaviour
    {
        /// <summary>
        /// Shows count items, the children of the scroller's Container (this object's sibling; made from prefab where
        /// there are fewer, named by their index), fills each with fill(item, index) and hides the ones past count.
        /// </summary>
        public void StartScrollView(GameObject prefab, int count, Action<GameObject, int> fill)
        {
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
                item.name = i.ToString();
                item.SetActive(true);
                fill(item, i);
            }
            for (int i = count; i < content.childCount; i++)
            {
                content.GetChild(i).gameObject.SetActive(false);
            }
        }
    }
}
