using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Security.Principal;

namespace EasyPay.View
{
    /// <summary>
    /// XAML markup extension that resolves Key in per-language tables. The tables are loaded once
    /// per process and picked by the language part of the current thread culture.
    /// </summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class Lang : MarkupExtension
    {
        public Lang() { }
        public Lang(string key) : this()
        {
            this.Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; private set; }

        private static Dictionary<string, Dictionary<string, string>> dict = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Loads one table per listed language. A language whose resource fails to load may be
        /// absent or empty, and lookups for it return the placeholder text.
        /// </summary>
        static Lang()
        {
            var all = new string[] { "zh", "en", "pt", "es", "vi", "th", "de", "fr", "ru", "ko","ja" };

            foreach (var language in all)
            {
                try
                {
                    var res = GetResourceDict(language);

                    if (res != null)
                    {
                        dict.Add(language, res);
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Each line is "key,value" split at the first comma only, so values may contain commas:
        /// "Title,Hello, world" gives key "Title" and value "Hello, world". Lines without a comma
        /// are skipped. A duplicate key makes Add throw, and the dictionary read up to that line is
        /// returned.
        /// </summary>
        private static Dictionary<string, string> GetResourceDict(string name)
        {
            Dictionary<string, string> res = null;

            try
            {
                var r = Application.GetResourceStream(new Uri("Resources/Globalization/" + name + ".txt", UriKind.Relative));

                res = new Dictionary<string, string>();
                using StreamReader reader = new StreamReader(r.Stream);

                while (!reader.EndOfStream)
                {
                    string str = reader.ReadLine();

                    if (!string.IsNullOrEmpty(str) && str.Contains(","))
                    {
                        var tmp = str.Split(new[] { ',' }, 2);

                        res.Add(tmp[0], tmp[1]);
                    }

                }

                return res;
            }
            catch (Exception)
            {

            }

            return res;
        }

        /// <summary>
        /// Used by the XAML parser. The culture is read when the markup is evaluated, so a later
        /// culture change does not update text already loaded.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
            if (currentCulture != null)
            {
                var name = currentCulture.Name;
                // "zh-CN" becomes "zh", and a neutral name such as "en" is used as is. The
                // invariant culture's empty name matches no table.
                var tmp = name.Contains("-") ? name.Split('-')[0] : name;

                if (dict.TryGetValue(tmp, out var res))
                {
                    if (res.TryGetValue(Key, out var translation))
                        return translation;
                }
            }
            return "<Translation not found>";
        }

        /// <summary>
        /// Same lookup as the XAML path, for calls from code.
        /// </summary>
        public string ProvideValue()
        {
            CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;
            if (currentCulture != null)
            {
                var name = currentCulture.Name;
                var tmp = name.Contains("-") ? name.Split('-')[0] : name;

                if (dict.TryGetValue(tmp, out var res))
                {
                    if (res.TryGetValue(Key, out var translation))
                        return translation;
                }
            }
            return "<Translation not found>";
        }
    }
}
