using System;
using UnityEngine.UI;

namespace torveNia
{
    public static class ExtensionText
    {
        public static void SetTextContent(this Text text, string key)
        {
            Localize(text).SetContent(key, null, null);
        }

        //翻译后的文本先经edit处理再显示,edit可为null
        public static void SetTextContent(this Text text, string key, Func<string, string> edit)
        {
            Localize(text).SetContent(key, edit, null);
        }

        //翻译后的文本作为格式串,如"是否花费{0}钻扩充背包"
        public static void SetTextContent(this Text text, string format, object arg0, params object[] args)
        {
            object[] all = new object[args.Length + 1];
            all[0] = arg0;
            args.CopyTo(all, 1);
            Localize(text).SetContent(format, null, all);
        }

        static Localization Localize(Text text)
        {
            Localization localization = text.GetComponent<Localization>();
            if (localization == null)
            {
                localization = text.gameObject.AddComponent<Localization>();
            }
            return localization;
        }
    }
}
