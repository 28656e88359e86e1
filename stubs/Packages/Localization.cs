// Stand-in of UnityEngine.Localization: a fixed list of locales and the selected one.
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization
{
    public class Locale
    {
        public string LocaleName { get; }
        public string Code { get; }
        public Locale(string code, string name) { Code = code; LocaleName = name; }
        public override string ToString() => LocaleName + " (" + Code + ")";
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>
        {
            new Locale("en", "English"), new Locale("de", "German"), new Locale("fr", "French"), new Locale("es", "Spanish")
        };
    }

    public static class LocalizationSettings
    {
        class Done : AsyncOperation { public override bool isDone => true; }

        /// <summary>
        /// Always an already finished operation here; Unity's is an AsyncOperationHandle that
        /// completes only once the settings have loaded.
        /// </summary>
        public static AsyncOperation InitializationOperation => new Done();
        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
        public static Locale SelectedLocale { get; set; }
    }
}
