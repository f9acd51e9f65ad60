using System.Configuration;

namespace PDFConverter.API
{
    public static class Macros
    {
        /// <summary>
        /// 任务ID计数
        /// </summary>
        public static int TaskIdIterator;

        /// <summary>
        /// PDF转其它格式的转换服务地址（App.config 的 PDFConvertAPIURL）
        /// </summary>
        public static string PDFConvertAPIURL = ConfigurationManager.AppSettings["PDFConvertAPIURL"];

        /// <summary>
        /// 其它格式转PDF的转换服务地址（App.config 的 ConvertToPDFAPIURL）
        /// </summary>
        public static string ConvertToPDFAPIURL = ConfigurationManager.AppSettings["ConvertToPDFAPIURL"];
    }
}
