using System.Globalization;

namespace ControlLibrary
{
    public static class Lang
    {
        /// <summary>
        /// The culture for lang ("ja-JP", "en-US"), or for the user's UI language when lang is
        /// empty; a language other than Japanese or English gives en-US. It becomes the UI
        /// culture of every thread, so ControlLibrary's texts follow it too.
        /// </summary>
        public static CultureInfo SetCultureInfo(string lang)
        {
            CultureInfo culture = string.IsNullOrEmpty(lang) ? CultureInfo.CurrentUICulture : new CultureInfo(lang);
            if ("ja" != culture.TwoLetterISOLanguageName && "en" != culture.TwoLetterISOLanguageName)
                culture = new CultureInfo("en-US");
            CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            return culture;
        } // SetCultureInfo
    } // Lang
}
