// The framework's panels: creates a panel from its prefab under the Canvas, shows it, and goes back to the one before.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace torveNia
{
    public static class Panels
    {
        /// <summary>Every panel made, by its object name ("ShopPanel").</summary>
        static readonly Dictionary<string, UIBehaviour> panels = new Dictionary<string, UIBehaviour>();

        /// <summary>The windows opened one over the other; Back closes the top one.</summary>
        static readonly List<UIBehaviour> windows = new List<UIBehaviour>();

        /// <summary>
        /// Shows the panel "name" + "Panel" (made from the prefab "Prefabs/<name>Panel" with the class of that name the
        /// first time), then calls back with its object. A window hides the window under it; a pop (ViewType.ViewPop)
        /// shows over the windows and stays out of Back.
        /// </summary>
        public static void CreatePanel(string name, LuaFunction callback = null, ViewType type = ViewType.ViewWindow)
        {
            string panelName = name + "Panel";
            windows.RemoveAll(w => w == null);
            UIBehaviour panel = GetPanel(panelName);
            if (type == ViewType.ViewWindow)
            {
                windows.Remove(panel);
                if (windows.Count > 0)
                {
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
                panel.gameObject.SetActive(true);
            }
            if (type == ViewType.ViewWindow)
            {
                windows.Add(panel);
            }
            if (callback != null)
            {
                callback(panel.gameObject);
            }
        }

        /// <summary>The panel of that object name ("BattlePanel"; "Battle" also works), or null.</summary>
        public static UIBehaviour GetPanel(string name)
        {
            UIBehaviour panel;
            if (!panels.TryGetValue(name, out panel) && !panels.TryGetValue(name + "Panel", out panel))
            {
                return null;
            }
            return panel;
        }

        /// <summary>Hides the top window and shows the one under it; the last window stays.</summary>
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
            windows[windows.Count - 1].gameObject.SetActive(true);
        }

        /// <summary>A destroyed panel leaves the lists.</summary>
        internal static void Remove(UIBehaviour panel)
        {
            foreach (KeyValuePair<string, UIBehaviour> pair in panels)
            {
                if (ReferenceEquals(pair.Value, panel))
                {
                    panels.Remove(pair.Key);
                    break;
                }
            }
            windows.Remove(panel);
        }

        static UIBehaviour Make(string panelName)
        {
            Type type = typeof(Panels).Assembly.GetType(panelName);
            if (type == null || !typeof(UIBehaviour).IsAssignableFrom(type))
            {
                throw new ArgumentException("no panel class " + panelName);
            }
            GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/" + panelName));
            go.name = panelName;
            Transform tr = go.transform;
            tr.SetParent(GameObject.Find("Canvas").transform);
            tr.localScale = Vector3.one;
            tr.localPosition = Vector3.zero;
            go.SetActive(true);
            UIBehaviour panel = (UIBehaviour)go.AddComponent(type);
            panels[panelName] = panel;
            return panel;
        }
    }
}
