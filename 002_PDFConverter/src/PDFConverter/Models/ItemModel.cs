using PdfSharp.Pdf;
using System.Collections.Generic;
using System.Windows.Media;

namespace PDFConverter.Models
{
    /// <summary>
    /// Plain data holder with no behavior. Every property stays null or zero until a caller sets
    /// it.
    /// </summary>
    public class ItemModel
    {
        /// <summary>
        /// 当前PDF id
        /// </summary>
        public PdfObjectID PdfObjectID { get; set; }

        public string ToolTip { get; set; }

        public int CurrentPageIndex { get; set; }

        public int FormatIndex { get; set; }

        /// <summary>
        /// 当前Visual集合
        /// </summary>
        public List<Visual> CurrentVisualList { get; set; }

        public byte[] ImageData { get; set; }
    }
}
