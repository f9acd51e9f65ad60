/*
 * Operations a document preview supports: zooming, printing with settings, and saving, where
 * SaveAs reports success.
 */
using PDFConverter.Models;

namespace PDFConverter.Interfaces
{
    /// <summary>
    /// 文档预览的基本操作
    /// </summary>
    public interface IDocumentBaseOperation
    {
        void ZoomIn();

        void ZoomOut();

        void Print(PrintModel printModel);

        bool SaveAs();

        void Save();
    }
}
