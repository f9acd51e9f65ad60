/*
 * Converters that run on the local machine: rendering pages to images with PdfiumViewer,
 * encrypting and decrypting with PDFsharp, and watermarking through LimitToastHelp. Each one
 * overrides Run, which ConvertAPIBase calls on a background thread, and any exception becomes an
 * OnConvertFailed event. Only the image converter reports progress past 0 or checks the token.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using PDFConverter.LimitToast;
using PdfSharp.Pdf.IO;

namespace PDFConverter.API
{
    /// <summary>
    /// PDF转图片：每页一个文件，保存到 SavePath
    /// </summary>
    public class PDF2ImageConverter : ConvertAPIBase
    {
        public PDF2ImageConverter(PDFConvertArg arg) : base(arg)
        {
        }

        protected override string Run(CancellationToken token)
        {
            // Only bmp and jpg get their own encoder. Any other extension, jpeg included, is
            // encoded as PNG but saved under that extension.
            var format = Arg.OutPutExtension == "bmp" ? ImageFormat.Bmp : Arg.OutPutExtension == "jpg" ? ImageFormat.Jpeg : ImageFormat.Png;
            using (var document = PdfiumViewer.PdfDocument.Load(Arg.FileFullPath))
            {
                // Cancellation is checked between pages, and pages already saved stay on disk.
                for (int i = 0; i < document.PageCount && !token.IsCancellationRequested; i++)
                {
                    using (var image = document.Render(i, 150, 150, PdfiumViewer.PdfRenderFlags.Annotations))
                    {
                        image.Save(Path.Combine(Arg.SavePath, $"{Arg.FileNameWithoutExtension}_{i + 1}.{Arg.OutPutExtension}"), format);
                    }
                    // Example: after page 3 of 4 this reports 0.75.
                    ReportProgress((float)(i + 1) / document.PageCount);
                }
            }
            // Returns the folder, because each page becomes its own file, named like a_1.png.
            return Arg.SavePath;
        }
    }

    /// <summary>
    /// PDF加密：以 Password 作为打开与编辑密码
    /// </summary>
    public class PDFEncrypter : ConvertAPIBase
    {
        public PDFEncrypter(PDFConvertArg arg) : base(arg)
        {
        }

        protected override string Run(CancellationToken token)
        {
            var targetPath = GetTargetPath("_encrypted");
            using (var document = PdfReader.Open(Arg.FileFullPath, PdfDocumentOpenMode.Modify))
            {
                // One password serves as both the open password and the permissions password.
                document.SecuritySettings.UserPassword = Arg.Password;
                document.SecuritySettings.OwnerPassword = Arg.Password;
                document.Save(targetPath);
            }
            return targetPath;
        }
    }

    /// <summary>
    /// PDF解密：去除密码保护
    /// </summary>
    public class PDFDecrypter : ConvertAPIBase
    {
        public PDFDecrypter(PDFConvertArg arg) : base(arg)
        {
        }

        protected override string Run(CancellationToken token)
        {
            var targetPath = GetTargetPath("_decrypted");
            // Arg.Password opens the protected file, and all encryption is removed before the save
            // to a new path.
            using (var document = PdfReader.Open(Arg.FileFullPath, Arg.Password, PdfDocumentOpenMode.Modify))
            {
                document.SecurityHandler.SetEncryptionToNoneAndResetPasswords();
                document.Save(targetPath);
            }
            return targetPath;
        }
    }

    /// <summary>
    /// PDF添加水印（waterSetModel），输出到 SavePath
    /// </summary>
    public class PDFWaterMark : ConvertAPIBase
    {
        public PDFWaterMark(PDFConvertArg arg) : base(arg)
        {
        }

        protected override string Run(CancellationToken token)
        {
            var targetPath = LimitToastHelp.PDFAddWaterText(Arg.waterSetModel, Arg.FileFullPath, Arg.SavePath);
            // A null or empty path from the helper counts as failure, so the base raises
            // OnConvertFailed with this message.
            if (string.IsNullOrEmpty(targetPath))
            {
                throw new IOException("添加水印失败");
            }
            return targetPath;
        }
    }
}
