// The framework's Text extension: sets a text from a key of the Language table.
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

        /// <summary>The translated text passes through edit (may be null) before it is shown.</summary>
        public static void SetTextContent(this Text text, string key, Func<string, string> edit)
        {
            Localize(text).SetContent(key, edit, null);
        }

        /// <summary>The translated text is a format for the arguments, e.g. "是否花费{0}钻扩充背包".</summary>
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
