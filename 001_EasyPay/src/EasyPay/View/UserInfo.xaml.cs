using EasyPay.ViewModel;

using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary>
    /// UserInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfo : UserControl
    {
        public UserInfo()
        {
            InitializeComponent();
            // Each control creates its own view model, which its XAML bindings resolve against.
            DataContext = new UserInfoViewModel();
        }
    }
}
