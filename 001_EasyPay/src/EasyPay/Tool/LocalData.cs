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
}
