using System;
using System.Collections.Generic;
using UnityEngine;

namespace torveNia
{
    /// <summary>
    /// Static registry. Its state outlives any single panel, and entries leave only through Remove
    /// when a panel is destroyed.
    /// </summary>
    public static class Panels
    {
        //创建过的面板 key为物体名,如"ShopPanel"
        static readonly Dictionary<string, UIBehaviour> panels = new Dictionary<string, UIBehaviour>();

        //依次打开的窗口,Back关闭最上面的
        static readonly List<UIBehaviour> windows = new List<UIBehaviour>();

        //首次从预制体"Prefabs/<name>Panel"创建,挂上同名的类
        //窗口会隐藏下面的窗口;弹窗(ViewPop)显示在窗口之上,不参与Back
        public static void CreatePanel(string name, LuaFunction callback = null, ViewType type = ViewType.ViewWindow)
        {
            // A name such as "Shop" becomes "ShopPanel". That one string is the prefab path, the
            // GameObject name, the class name and the dictionary key.
            string panelName = name + "Panel";
            // Destroyed windows compare equal to null, so they are purged before the stack is used
            // to hide or show anything.
            windows.RemoveAll(w => w == null);
            UIBehaviour panel = GetPanel(panelName);
            if (type == ViewType.ViewWindow)
            {
                // Removing first moves a reopened window to the top rather than listing it twice.
                windows.Remove(panel);
                if (windows.Count > 0)
                {
                    // Only the window directly below is hidden. Lower ones were already hidden
                    // when they were covered.
                    windows[windows.Count - 1].gameObject.SetActive(false);
                }
            }
            if (panel == null)
            {
                panel = Make(panelName);
            }
            else
            {
                //已显示的窗口 重新打开
                panel.gameObject.SetActive(false);
                // Switching off and on again re-runs OnDisable and OnEnable, so the panel rebuilds
                // its view. ShopPanel reads FrameType there, for example.
                panel.gameObject.SetActive(true);
            }
            if (type == ViewType.ViewWindow)
            {
                windows.Add(panel);
            }
            if (callback != null)
            {
                // The callback runs after the panel is active, registered and on the window stack.
                callback(panel.gameObject);
            }
        }

        //name为完整的物体名,如"BattlePanel"
        public static UIBehaviour GetPanel(string name)
        {
            UIBehaviour panel;
            if (!panels.TryGetValue(name, out panel))
            {
                return null;
            }
            return panel;
        }

        //关闭最上面的窗口 显示下面的;最后一个窗口保留
        public static void Back()
        {
            windows.RemoveAll(w => w == null);
            if (windows.Count < 2)
            {
                return;
            }
            UIBehaviour top = windows[windows.Count - 1];
            windows.RemoveAt(windows.Count - 1);
            top.gameObject.SetActive(false);
            // This is a plain activation with no off/on toggle, so OnEnable runs only if the lower
            // window was hidden.
            windows[windows.Count - 1].gameObject.SetActive(true);
        }

        //面板销毁时调用
        internal static void Remove(UIBehaviour panel)
        {
            foreach (KeyValuePair<string, UIBehaviour> pair in panels)
            {
                if (ReferenceEquals(pair.Value, panel))
                {
                    panels.Remove(pair.Key);
                    // Leave the loop right after Remove. Changing the dictionary invalidates the
                    // running enumerator.
                    break;
                }
            }
            // Dropping a window here does not re-show the window below it.
            windows.Remove(panel);
        }

        static UIBehaviour Make(string panelName)
        {
            // The type is looked up by its bare name in this assembly, so a panel class must sit
            // in the global namespace and derive from UIBehaviour.
            Type type = typeof(Panels).Assembly.GetType(panelName);
            if (type == null || !typeof(UIBehaviour).IsAssignableFrom(type))
            {
                throw new ArgumentException("面板类不存在,panelName:" + panelName);
            }
            GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/" + panelName));
            go.name = panelName;
            Transform tr = go.transform;
            // GameObject.Find only sees active objects. With no active "Canvas", the .transform
            // access throws.
            tr.SetParent(GameObject.Find("Canvas").transform);
            tr.localScale = Vector3.one;
            tr.localPosition = Vector3.zero;
            go.SetActive(true);
            // The object is already active, so AddComponent runs Awake (and OnAwake) and OnEnable
            // before returning. Start waits for the next frame.
            UIBehaviour panel = (UIBehaviour)go.AddComponent(type);
            panels[panelName] = panel;
            return panel;
        }
    }
}
