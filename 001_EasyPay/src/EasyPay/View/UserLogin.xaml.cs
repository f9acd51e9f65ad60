using EasyPay.ViewModel;
using HandyControl.Controls;
using HandyControl.Tools.Extension;

using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary>
    /// UserLogin.xaml 的交互逻辑
    /// </summary>
    public partial class UserLogin : UserControl
    {
        public UserLogin()
        {
            InitializeComponent();
            // Each instance gets a new view model; its XAML bindings resolve against that
            // instance.
            DataContext = new UserLoginViewModel();
        }
    }
}
