// The framework's languages: the current one, the Language table's texts, and the switch that redraws the shown texts.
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

        /// <summary>"chinese" or "english", the Language table's columns.</summary>
        public string Language { get; private set; }

        LocalizationManager()
        {
            Language = "chinese";
        }

        /// <summary>The key's text in the current language; the key itself where the table has none.</summary>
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
