using System;
using UnityEngine;
using UnityEngine.UI;

namespace torveNia
{
    //记住文本的key 切换语言时刷新
    public class Localization : MonoBehaviour
    {
        string key;
        Func<string, string> edit;
        object[] args;

        void Awake()
        {
            LocalizationManager.Instance.Add(this);
        }

        void OnDestroy()
        {
            LocalizationManager.Instance.Remove(this);
        }

        public void SetContent(string key)
        {
            SetContent(key, null, null);
        }

        internal void SetContent(string key, Func<string, string> edit, object[] args)
        {
            this.key = key;
            this.edit = edit;
            this.args = args;
            Refresh();
        }

        internal void Refresh()
        {
            if (key == null)
            {
                return;
            }
            string s = LocalizationManager.Instance.GetText(key);
            if (args != null)
            {
                s = string.Format(s, args);
            }
            if (edit != null)
            {
                s = edit(s);
            }
            GetComponent<Text>().text = s;
        }
    }
}
