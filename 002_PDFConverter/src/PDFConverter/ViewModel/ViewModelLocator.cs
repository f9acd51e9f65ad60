/*
 * Hands out one instance of each view model per locator. Each property builds its view model on
 * first read, caches it in the matching field and returns that instance on every later read.
 * Nothing is constructed until its property is read, so construction follows the order in which
 * bindings or code first ask. Some public names differ from their types, such as
 * PDFToTaskViewModel for PDFConvertTaskViewModel and PDFEncrypt for PdfEncryptViewModel, and
 * binding paths must use the property names.
 */
using PDFConverter.ViewModel.Progress;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// 全局唯一的 ViewModel 实例（资源 "Locator" 与 App.Locator）
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Each field stays null until its property below is first read.
        /// </summary>
        private MainViewModel main;
        private PdfActionsViewModel pdfActions;
        private PDFConvertTaskViewModel pdfToTaskViewModel;
        private ToPDFTaskViewModel toPDFTaskViewModel;
        private PdfEncryptViewModel pdfEncrypt;
        private PdfDecryptViewModel pdfDecrypt;
        private PdfAddWatermarkViewModel pdfAddWaterMark;
        private MergePdfViewModel pdfMerge;
        private SplitPdfViewModel pdfSplit;
        private PdfPageDeletViewModel pdfPageDelet;
        private PdfPageExportViewModel pdfPageExport;
        private PdfDocPreviewViewModel pdfDocPreviewViewModel;
        private ProgressOfd2PdfViewModel progressOfd2Pdf;
        private FeedbackViewModel feedback;

        /// <summary>
        /// The ?? assignment builds and stores the view model on the first read only; later reads
        /// return the stored instance.
        /// </summary>
        public MainViewModel Main => main ?? (main = new MainViewModel());

        public PdfActionsViewModel PdfActions => pdfActions ?? (pdfActions = new PdfActionsViewModel());

        public PDFConvertTaskViewModel PDFToTaskViewModel => pdfToTaskViewModel ?? (pdfToTaskViewModel = new PDFConvertTaskViewModel());

        public ToPDFTaskViewModel ToPDFTaskViewModel => toPDFTaskViewModel ?? (toPDFTaskViewModel = new ToPDFTaskViewModel());

        public PdfEncryptViewModel PDFEncrypt => pdfEncrypt ?? (pdfEncrypt = new PdfEncryptViewModel());

        public PdfDecryptViewModel PDFDecrypt => pdfDecrypt ?? (pdfDecrypt = new PdfDecryptViewModel());

        public PdfAddWatermarkViewModel PDFAddWaterMark => pdfAddWaterMark ?? (pdfAddWaterMark = new PdfAddWatermarkViewModel());

        public MergePdfViewModel PDFMerge => pdfMerge ?? (pdfMerge = new MergePdfViewModel());

        public SplitPdfViewModel PDFSplit => pdfSplit ?? (pdfSplit = new SplitPdfViewModel());

        public PdfPageDeletViewModel PDFPageDelet => pdfPageDelet ?? (pdfPageDelet = new PdfPageDeletViewModel());

        public PdfPageExportViewModel PDFPageExport => pdfPageExport ?? (pdfPageExport = new PdfPageExportViewModel());

        public PdfDocPreviewViewModel PdfDocPreviewViewModel => pdfDocPreviewViewModel ?? (pdfDocPreviewViewModel = new PdfDocPreviewViewModel());

        public ProgressOfd2PdfViewModel ProgressOfd2Pdf => progressOfd2Pdf ?? (progressOfd2Pdf = new ProgressOfd2PdfViewModel());

        public FeedbackViewModel Feedback => feedback ?? (feedback = new FeedbackViewModel());
    }
}
