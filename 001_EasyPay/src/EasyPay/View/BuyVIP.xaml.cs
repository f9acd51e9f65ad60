using EasyPay.Control;
using EasyPay.Model;
using EasyPay.Utils;
using EasyPay.ViewModel;
using HandyControl.Controls;
using System.Windows;

namespace EasyPay.View
{
    /// <summary>
    /// BuyVIP.xaml 的交互逻辑
    /// </summary>
    public partial class BuyVIP
    {
        public BuyVIP()
        {
            InitializeComponent();
            // Created here so the Loaded handler can rely on a BuyVIPViewModel unless DataContext
            // is replaced.
            DataContext = new BuyVIPViewModel();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as BuyVIPViewModel)?.LoadCommand.Execute(null);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opened in the "BuyVIP" dialog host, the same token the view models use for their
            // dialogs.
            Dialog.Show(new SubscribeControl(), "BuyVIP");

        }
    }
}
