using EasyPay.ViewModel;

using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary>
    /// QRCode.xaml 的交互逻辑
    /// </summary>
    public partial class QRCode : UserControl
    {
        public QRCode()
        {
            InitializeComponent();
            // The Loaded handler does nothing unless DataContext is still a QRCodeViewModel.
            DataContext = new QRCodeViewModel();
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as QRCodeViewModel)?.LoadedCommand.Execute(null);
        }
    }
}
