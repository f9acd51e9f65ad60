using System;
using System.Threading;
using System.Globalization;
using System.Windows;

namespace EasyPay.Utils
{
    public class LanguageHelper
    {
        private static string currentLanguage;
        /// <summary>
        /// Cached after the first non-blank read of the thread culture name. The invariant culture
        /// has an empty name, so in that case the name is read again on every access.
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                if (string.IsNullOrWhiteSpace(currentLanguage))
                {
                    try
                    {
                        currentLanguage = Thread.CurrentThread.CurrentCulture.Name;
                    }
                    catch
                    {
                        currentLanguage = null;
                    }

                }
                return currentLanguage;
            }
            private set
            {
                currentLanguage = value;
            }
        }
        /// <summary>
        /// Each call merges another dictionary into the application resources. Later dictionaries
        /// win on duplicate keys, so repeated loads stack rather than replace.
        /// </summary>
        public static void LoadLanguage()
        {
            ResourceDictionary dict = null;
            try
            {
                string culture = CurrentLanguage;
                if (string.IsNullOrWhiteSpace(culture))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
                    CultureInfo currentCulture = CultureInfo.CurrentCulture;
                    dict = Application.LoadComponent(new Uri("/Resources/" + currentCulture.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
                    CurrentLanguage = currentCulture.Name;
                }
                else
                {
                    dict = Application.LoadComponent(new Uri("/Resources/" + culture + ".xaml", UriKind.Relative)) as ResourceDictionary;
                }
            }
            catch
            {
                // Any failure, such as no resource file for the culture name, falls back to
                // en.xaml. If that load throws too, the exception escapes.
                dict = Application.LoadComponent(new Uri("/Resources/en.xaml", UriKind.Relative)) as ResourceDictionary;
            }
            Application.Current.Resources.MergedDictionaries.Add(dict);
        }
        /// <summary>
        /// Returns string.Empty when the key is absent or loading throws. Keys match by exact,
        /// case-sensitive string comparison.
        /// </summary>
        public static string GetValue(string key)
        {
            string result = string.Empty;
            string culture = CurrentLanguage;
            ResourceDictionary dict = null;
            try
            {
                if (string.IsNullOrWhiteSpace(culture))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
                    CultureInfo currentCulture = CultureInfo.CurrentCulture;
                    dict = Application.LoadComponent(new Uri("/Resources/" + currentCulture.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
                    CurrentLanguage = currentCulture.Name;
                }
                else
                {
                    dict = Application.LoadComponent(new Uri("/Resources/" + culture + ".xaml", UriKind.Relative)) as ResourceDictionary;
                    foreach (var item in dict.Keys)
                    {
                        if (item.ToString() == key)
                        {
                            result = dict[key].ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
                // quiet here.
            }
            return result;
        }

        /// <summary>
        /// Keeps the part before the first dash, e.g. "zh-CN" gives "zh". A name with no dash comes
        /// back whole, and null falls to "en".
        /// </summary>
        public static string GetLanguage(string lang)
        {
            try
            {
                return lang.Split('-')[0];
            }
            catch
            {
                return "en";
            }
        }
    }
}
