/*
 * Carries what one conversion task needs: source, output folder and extension, server URL,
 * password, watermark settings, and the TaskID echoed in every event.
 */
using PDFConverter.LimitToast;

namespace PDFConverter.API
{
    /// <summary>
    /// 转换参数
    /// </summary>
    public class PDFConvertArg
    {
        public string FileNameWithoutExtension { get; set; }

        public string FileFullPath { get; set; }

        public string ConvertURL { get; set; }

        /// <summary>
        /// Every ConvertAPIBase event passes this back so listeners can match the event to its
        /// task.
        /// </summary>
        public int TaskID { get; set; }

        /// <summary>
        /// 转为PDF时为源文件扩展名（含点），其它为目标扩展名（不含点）
        /// </summary>
        public string Arg_Type { get; set; }

        /// <summary>
        /// 输出文件夹
        /// </summary>
        public string SavePath { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// 输出扩展名（不含点）
        /// </summary>
        public string OutPutExtension { get; set; }

        public PDFWaterToolModel waterSetModel { get; set; }
    }
}
