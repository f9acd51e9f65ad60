/*
 * Handles start-up and command-line files. The constructor reads the channel setting. OnStartup
 * initializes the dispatcher helper, takes the locator from resources, creates the main view model
 * before the window, shows the window, and then routes any command-line files.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using GoogleAnalysis.Shared;
using PDFConverter.Enums;
using PDFConverter.Utils;
using PDFConverter.ViewModel;

namespace PDFConverter
{
    /// <summary>
    /// App.xaml 的交互逻辑（由 SIApplicationWrapper 启动）
    /// </summary>
    public partial class App : Application
    {
        public static ViewModelLocator Locator { get; private set; }

        /// <summary>
        /// 命令行传入的文件（右键菜单、双击打开）
        /// </summary>
        public static string[] AssociateFiles { get; set; } = new string[0];

        /// <summary>
        /// 渠道
        /// </summary>
        public static DataServicesPlatform platform { get; private set; }

        public static void ClearExeAction()
        {
            AssociateFiles = new string[0];
        }

        public App()
        {
            // A missing or non-numeric value leaves channel at 0, and 0 is what gets stored and
            // cast to the platform enum.
            int.TryParse(ConfigurationManager.AppSettings["ChannelName"], out int channel);
            AppDomain.CurrentDomain.SetData("ChannelName", channel);
            platform = (DataServicesPlatform)channel;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherHelper.Initialize();
            SettingConfig.Instance.RecordLaunch();
            // Locator must be assigned before MainWindow is constructed, because that constructor
            // subscribes through App.Locator.
            Locator = (ViewModelLocator)Resources["Locator"];
            var main = Locator.Main; // 账号初始化先于各界面
            MainWindow = new MainWindow { DataContext = main };
            MainWindow.Show();
            OpenAssociateFiles(AssociateFiles);
        }

        /// <summary>
        /// 右键菜单：第一个参数为功能类型，其后为文件；双击打开：单个 PDF 或 OFD 文件在预览中打开
        /// </summary>
        internal static void OpenAssociateFiles(string[] args)
        {
            // Enum.TryParse also accepts numbers, so 3 would mean PDF2Image. Example: PDFMerge
            // a.pdf b.pdf stores the two files, selects the tab and, since no case below matches
            // PDFMerge, runs PdfActions.RightKeyCmd.
            if (args.Length > 1 && Enum.TryParse(args[0], out ConvertType type))
            {
                AssociateFiles = args.Skip(1).ToArray();
                // These range tests depend on declaration order: PDF2Word through PDF2TXT go to
                // the PDF-to task, and Word2PDF through OFD2PDF go to the to-PDF task.
                ConvertViewModelBase viewModel = type <= ConvertType.PDF2TXT ? Locator.PDFToTaskViewModel
                    : type <= ConvertType.OFD2PDF ? Locator.ToPDFTaskViewModel
                    : type == ConvertType.PDFAddWatermark ? Locator.PDFAddWaterMark
                    : type == ConvertType.PDFEncrypt ? Locator.PDFEncrypt
                    : type == ConvertType.PDFDecrypt ? (ConvertViewModelBase)Locator.PDFDecrypt : null;
                ((MainWindow)Current.MainWindow).SelectConvertTypeTab(type);
                if (viewModel != null)
                {
                    viewModel.RightKeyCmd.Execute(type);
                }
                else
                {
                    Locator.PdfActions.RightKeyCmd.Execute(type);
                }
            }
            else if (args.Length == 1 && new[] { ".pdf", ".ofd" }.Contains(Path.GetExtension(args[0]).ToLower()))
            {
                ((MainWindow)Current.MainWindow).PreviewTab.IsSelected = true;
                // A lone .pdf or .ofd argument, in any letter case, opens in the preview tab. Any
                // other single argument is ignored.
                Locator.ProgressOfd2Pdf.ProcessOpenFileCmd.Execute(args[0]);
            }
        }
    }
}
