using System.Collections.Generic;

namespace EasyPay.Tool
{
    /// <summary>
    /// 本地键值存储
    /// </summary>
    public interface LocalData
    {
        string GetValue(string key);

        void SetValue(string key, string value);

        void RemoveValue(string key);
    }

    /// <summary>
    /// Backed by the application settings; every write calls Save, so each SetValue or RemoveValue
    /// is persisted at once.
    /// </summary>
    public class Win32LocalData : LocalData
    {
        public string GetValue(string key)
        {
            // Returns null only when the stored value is null; a key that is not a defined setting
            // is not caught here.
            return Properties.Settings.Default[key]?.ToString();
        }

        /// <summary>
        /// Stores an empty string instead of deleting the setting, so a later GetValue returns ""
        /// here, while the UWP store returns null for a removed key.
        /// </summary>
        public void RemoveValue(string key)
        {
            Properties.Settings.Default[key] = string.Empty;
            Properties.Settings.Default.Save();
        }

        public void SetValue(string key, string value)
        {
            Properties.Settings.Default[key] = value;
            Properties.Settings.Default.Save();
        }
    }



    public class UWPLocalData : LocalData
    {

        public string GetValue(string key)
        {
            if (Windows.Storage.ApplicationData.Current.LocalSettings.Values.ContainsKey(key))
                return Windows.Storage.ApplicationData.Current.LocalSettings.Values[key].ToString();
            else
                return null;
        }

        public void SetValue(string key, string value)
        {
            if (Windows.Storage.ApplicationData.Current.LocalSettings.Values.ContainsKey(key))
                Windows.Storage.ApplicationData.Current.LocalSettings.Values[key] = value;
            else
                Windows.Storage.ApplicationData.Current.LocalSettings.Values.Add(key, value);
        }

        public void RemoveValue(string key)
        {
            if (Windows.Storage.ApplicationData.Current.LocalSettings.Values.ContainsKey(key))
                Windows.Storage.ApplicationData.Current.LocalSettings.Values.Remove(key);
        }
    }

    public static class LocalDataFactory
    {
        private static LocalData instance;

        /// <summary>
        /// The environment is checked only on the first call; every later call returns that same
        /// instance.
        /// </summary>
        public static LocalData GetLocalDataByCurrentEnv()
        {
            if (instance == null)
            {
                if (EnvironmentHelper.IsUWPEnvironment)
                {
                    instance = new UWPLocalData();
                }
                else
                {
                    instance = new Win32LocalData();
                }
            }
            return instance;
        }
    }
}
