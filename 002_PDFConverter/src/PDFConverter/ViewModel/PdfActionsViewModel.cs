using GalaSoft.MvvmLight;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using PDFConverter.Enums;

namespace PDFConverter.ViewModel
{
    public class PdfActionsViewModel : ViewModelBase
    {
        #region 属性
        /// <summary>
        /// This is the tab index captured on mouse-down. It is compared with the index on mouse-up
        /// to detect a tab switch made by that click.
        /// </summary>
        private int lastSelectedIndex;
        public RelayCommand<SelectionChangedEventArgs> ChangeModeCmd { get; set; }
       
        public RelayCommand<ConvertType> RightKeyCmd { get; set; }

        public RelayCommand AddFileCmd { get; set; }

        public RelayCommand ClearPdfListCommand { get; set; }

        public RelayCommand<MouseButtonEventArgs> PreviewMouseLeftButtonDownCmd { get; set; }

        public RelayCommand<MouseButtonEventArgs> PreviewMouseLeftButtonUpCmd { get; set; }

        private ConvertType showConvertType;
        /// <summary>
        /// 当前展示的功能类型
        /// </summary>
        public ConvertType ShowConvertType
        {
            get { return showConvertType; }
            set { Set(() => ShowConvertType, ref showConvertType, value); }
        }
        #endregion

        public PdfActionsViewModel()
        {
            AddFileCmd = new RelayCommand(AddFileMethod);
            ClearPdfListCommand = new RelayCommand(ClearPdfListMethod);
            ChangeModeCmd = new RelayCommand<SelectionChangedEventArgs>(ChangeModeMethod);
            RightKeyCmd = new RelayCommand<ConvertType>(RightKeyMethod);
            PreviewMouseLeftButtonDownCmd = new RelayCommand<MouseButtonEventArgs>(PreviewMouseLeftButtonDown);
            PreviewMouseLeftButtonUpCmd = new RelayCommand<MouseButtonEventArgs>(PreviewMouseLeftButtonUp);
        }

        /// <summary>
        /// The preview event runs before the TabItem handles the click and changes the selection,
        /// so SelectedIndex here is still the tab being left.
        /// </summary>
        private void PreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!(e.Source is TabItem))
            {
                return;
            }

            var tabControl = Helper.TreeHelper.FindParent<TabControl>((TabItem)e.Source);
            lastSelectedIndex = tabControl.SelectedIndex;
        }

        private void PreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!(e.Source is TabItem))
            {
                return;
            }
            var tabControl = Helper.TreeHelper.FindParent<TabControl>((TabItem)e.Source);

            int selectedIndex = tabControl.SelectedIndex;

            // Index 0 is split, 2 is page delete and 3 is page export. The prompt is shown only
            // when the list being left holds more than 15 entries: 16 prompts, 15 does not.
            var hasPdfSplit = lastSelectedIndex == 0 && App.Locator.PDFSplit.PdfPageInfos.Count > 15;
            var hasPdfDelet = lastSelectedIndex == 2 && App.Locator.PDFPageDelet.PdfPageInfos.Count > 15;
            var hasPdfExport = lastSelectedIndex == 3 && App.Locator.PDFPageExport.PdfPageInfos.Count > 15;
            // Releasing the mouse on the same tab never prompts.
            if (lastSelectedIndex != selectedIndex && (hasPdfSplit || hasPdfExport || hasPdfDelet))
            {
                if (MessageBox.Show("离开此功能会清空此列表，是否离开？", System.Reflection.Assembly.GetExecutingAssembly()
                        .GetName()
                        .Name, MessageBoxButton.YesNo).Equals(MessageBoxResult.Yes))
                {
                    // Yes lets the switch stand and clears only the list of the tab that was left.
                    switch (lastSelectedIndex)
                    {
                        case 0:
                            App.Locator.PDFSplit.Clear();
                            break;
                        case 2:
                            App.Locator.PDFPageDelet.Clear();
                            break;
                        case 3:
                            App.Locator.PDFPageExport.Clear();
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // No puts the previous tab back, undoing the selection made by the click.
                    tabControl.SelectedIndex = lastSelectedIndex;
                }
            }
        }
        /// <summary>
        /// 切换页面时记录当前功能类型
        /// </summary>
        /// <param name="EventArgs"></param>
        private void ChangeModeMethod(SelectionChangedEventArgs eventArgs)
        {
            // The mode comes from the attached ConvertTypeProperty on the selected TabItem, not
            // from its index, so the tabs can be reordered without breaking this.
            if (eventArgs.Source is TabControl tab)
            {
                //取当前页面的转换类型
                var convertType = (ConvertType)((TabItem)tab.SelectedItem).GetValue(Helper.TabItemAttach.ConvertTypeProperty);
                //赋值
                ShowConvertType = convertType;
            }
        }
        /// <summary>
        /// 清空列表
        /// </summary>
        private void ClearPdfListMethod()
        {
            // Only merge, encrypt, decrypt and watermark have a clear action. Split, page delete
            // and page export fall through to nothing.
            switch (ShowConvertType)
            {
                case ConvertType.PDFMerge:
                    App.Locator.PDFMerge.ClearPdfListCommand.Execute(null);
                    break;
                case ConvertType.PDFEncrypt:
                    App.Locator.PDFEncrypt.ClearAllTaskCmd.Execute(null);
                    break;
                case ConvertType.PDFDecrypt:
                    App.Locator.PDFDecrypt.ClearAllTaskCmd.Execute(null);
                    break;
                case ConvertType.PDFAddWatermark:
                    App.Locator.PDFAddWaterMark.ClearAllTaskCmd.Execute(null);
                    break;
                case ConvertType.PDFDeletPage:
                case ConvertType.PDFExportPage:
                default:
                    break;
            }
        }

        /// <summary>
        /// 添加文件
        /// </summary>
        private void AddFileMethod()
        {
            // Watermark, encrypt and decrypt expose AddFileCmd. The page-based functions expose
            // LoadPdfCommand instead.
            switch (ShowConvertType)
            {
                case ConvertType.PDFSplit:
                    App.Locator.PDFSplit.LoadPdfCommand.Execute(null);
                    break;
                case ConvertType.PDFMerge:
                    App.Locator.PDFMerge.LoadPdfCommand.Execute(null);
                    break;
                case ConvertType.PDFDeletPage:
                    App.Locator.PDFPageDelet.LoadPdfCommand.Execute(null);
                    break;
                case ConvertType.PDFExportPage:
                    App.Locator.PDFPageExport.LoadPdfCommand.Execute(null);
                    break;
                case ConvertType.PDFAddWatermark:
                    App.Locator.PDFAddWaterMark.AddFileCmd.Execute(null);
                    break;
                case ConvertType.PDFEncrypt:
                    App.Locator.PDFEncrypt.AddFileCmd.Execute(null);
                    break;
                case ConvertType.PDFDecrypt:
                    App.Locator.PDFDecrypt.AddFileCmd.Execute(null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 右键添加文件
        /// </summary>
        /// <param name="converType"></param>
        private void RightKeyMethod(ConvertType converType)
        {
            // The mode is switched first, so later add and clear actions go to the same function.
            // Only the four page-based functions forward the right-click. Any other type only
            // changes the mode.
            ShowConvertType = converType;
            switch (ShowConvertType)
            {
                case ConvertType.PDFSplit:
                   App.Locator.PDFSplit.RightKeyCmd.Execute(null);
                    break;
                case ConvertType.PDFMerge:
                    App.Locator.PDFMerge.RightKeyCmd.Execute(null);
                    break;
                case ConvertType.PDFDeletPage:
                    App.Locator.PDFPageDelet.RightKeyCmd.Execute(null);
                    break;
                case ConvertType.PDFExportPage:
                    App.Locator.PDFPageExport.RightKeyCmd.Execute(null);
                    break;
                default:
                    break;
            }
        }
    }
}
