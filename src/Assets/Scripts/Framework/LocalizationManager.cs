using System.Collections.Generic;
using LitJson;

namespace torveNia
{
    public class LocalizationManager
    {
        static readonly LocalizationManager instance = new LocalizationManager();

        readonly List<Localization> shown = new List<Localization>();

        public static LocalizationManager Instance
        {
            get { return instance; }
        }

        //"chinese"或"english",即Language表的列名
        public string Language { get; private set; }

        LocalizationManager()
        {
            Language = "chinese";
        }

        //表中没有对应文本时返回key本身
        public string GetText(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }
            JsonData texts = Parser.GetTranslate(key);
            if (texts == null || !texts.Keys.Contains(Language))
            {
                return key;
            }
            return JsonMapper.ToObject<string>(JsonMapper.ToJson(texts[Language]));
        }

        public void ChangedLanguage(string language)
        {
            Language = language;
            foreach (Localization text in shown.ToArray())
            {
                text.Refresh();
            }
        }

        internal void Add(Localization text)
        {
            shown.Add(text);
        }

        internal void Remove(Localization text)
        {
            shown.Remove(text);
        }
    }
}
