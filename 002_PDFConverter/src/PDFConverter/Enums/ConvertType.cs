/*
 * Enumerations for feature types and for the ways a file can be added.
 */
namespace PDFConverter.Enums
{
    /// <summary>
    /// 功能（转换）类型，名称用于统计与比较，不可更改
    /// </summary>
    public enum ConvertType
    {
        /// <summary>
        /// Values run from 0 in this order. App routes command-line requests by comparing against
        /// PDF2TXT and OFD2PDF, so inserting or moving members changes that routing.
        /// </summary>
        PDF2Word,
        PDF2Excel,
        PDF2PPT,
        PDF2Image,
        PDF2TXT,
        Word2PDF,
        Excel2PDF,
        PPT2PDF,
        Image2PDF,
        TXT2PDF,
        OFD2PDF,
        HTML2PDF,
        WebsiteScreenshot,
        PDFSplit,
        PDFMerge,
        PDFDeletPage,
        PDFExportPage,
        PDFAddWatermark,
        PDFEncrypt,
        PDFDecrypt,
        PDFPreview
    }

    /// <summary>
    /// 添加文件的方式
    /// </summary>
    public enum AddFileBehaviorEnum
    {
        Default = 0,
        ClickTabItem,
        DragInFile
    }
}
