/*
 * Code-behind for the main window. It passes tab and mouse events to view-model commands from
 * App.Locator and keeps tab selection in step with the chosen ConvertType. App.Locator must be set
 * before the window is constructed. Selecting through SelectConvertTypeTab changes SelectedItem,
 * which raises SelectionChanged and so also runs the tab's command.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PDFConverter.Enums;
using PDFConverter.Helper;
using PDFConverter.ViewModel;
using PDFConverter.Views;

namespace PDFConverter
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑：把界面事件交给对应的命令
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // 拖入其它类型的文件时转换类型随之切换，页签跟随
            App.Locator.ToPDFTaskViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ConvertViewModelBase.ShowConvertType))
                {
                    // Passes false so that only the inner tab follows, and the outer tab stays as
                    // it is.
                    SelectConvertTypeTab(App.Locator.ToPDFTaskViewModel.ShowConvertType, false);
                }
            };
        }

        /// <summary>
        /// 选中功能类型对应的页签，selectOuter 时一并选中其外层页签
        /// </summary>
        public void SelectConvertTypeTab(ConvertType type, bool selectOuter = true)
        {
            // Every group that holds a tab tagged with type is updated. A type found in no group
            // changes nothing.
            foreach (var (outer, tabs) in new[] { (PdfToTab, PdfToTabs), (ToPdfTab, ToPdfTabs), (ToolsTab, ToolsTabs) })
            {
                var item = tabs.Items.OfType<TabItem>().FirstOrDefault(o => TabItemAttach.GetConvertType(o) == type);
                if (item != null)
                {
                    tabs.SelectedItem = item;
                    // This is an OR-assignment, so false never clears an outer tab that is already
                    // selected.
                    outer.IsSelected |= selectOuter;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as MainViewModel)?.LoadedCmd.Execute(null);
        }

        private void ConvertTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as lists or combo boxes.
            // Checking Source keeps only this TabControl's own changes.
            if (e.Source == sender && sender is TabControl tab && tab.SelectedItem is TabItem item)
            {
                (tab.DataContext as ConvertViewModelBase)?.ClickToPDFCmd.Execute(TabItemAttach.GetConvertType(item));
            }
        }

        private void ToolsTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source == sender)
            {
                // The raw event args are passed on, so the command sees the Tools tab's own
                // selection change.
                App.Locator.PdfActions.ChangeModeCmd.Execute(e);
            }
        }

        private void ToolsTab_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            App.Locator.PdfActions.PreviewMouseLeftButtonDownCmd.Execute(e);
        }

        private void ToolsTab_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.Locator.PdfActions.PreviewMouseLeftButtonUpCmd.Execute(e);
        }

        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            new FeedBackControl { Owner = this }.ShowDialog();
        }
    }
}
