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
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as MainViewModel)?.LoadedCmd.Execute(null);
        }

        private void ConvertTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source == sender && sender is TabControl tab && tab.SelectedItem is TabItem item)
            {
                (tab.DataContext as ConvertViewModelBase)?.ClickToPDFCmd.Execute(TabItemAttach.GetConvertType(item));
            }
        }

        private void ToolsTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source == sender)
            {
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
