using System;
using System.Threading;
using System.Globalization;
using System.Windows;

namespace EasyPay.Utils
{
    public class LanguageHelper
    {
        private static string getLanguage;
        public static string Getlanguage
        {
            get
            {
                if (string.IsNullOrWhiteSpace(getLanguage))
                {
                    try
                    {
                        getLanguage = Thread.CurrentThread.CurrentCulture.Name;
                    }
                    catch
                    {
                        getLanguage = null;
                    }

                }
                return getLanguage;
            }
            private set
            {
                getLanguage = value;
            }
        }
        public static void LoadLanguage()
        {
            ResourceDictionary dict = null;
            try
            {
                string culture = Getlanguage;
                if (string.IsNullOrWhiteSpace(culture))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
                    CultureInfo currentCulture = CultureInfo.CurrentCulture;
                    dict = Application.LoadComponent(new Uri("/Resources/" + currentCulture.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
                    Getlanguage = currentCulture.Name;
                }
                else
                {
                    dict = Application.LoadComponent(new Uri("/Resources/" + culture + ".xaml", UriKind.Relative)) as ResourceDictionary;
                }
            }
            catch
            {
                dict = Application.LoadComponent(new Uri("/Resources/en.xaml", UriKind.Relative)) as ResourceDictionary;
            }
            Application.Current.Resources.MergedDictionaries.Add(dict);
        }
        public static string GetValue(string key)
        {
            string result = string.Empty;
            string culture = Getlanguage;
            ResourceDictionary dict = null;
            try
            {
                if (string.IsNullOrWhiteSpace(culture))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
                    CultureInfo currentCulture = CultureInfo.CurrentCulture;
                    dict = Application.LoadComponent(new Uri("/Resources/" + currentCulture.Name + ".xaml", UriKind.Relative)) as ResourceDictionary;
                    Getlanguage = currentCulture.Name;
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

        public static string GetLanguage(string lang)
        {
            try
            {
                var item = lang.Split('-')[0];
                return item;
            }
            catch
            {
                return "en";
            }
        }
    }
}
