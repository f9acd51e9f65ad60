using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary>
    /// VipInfoTip.xaml 的交互逻辑
    /// </summary>
    public partial class VipInfoTip : UserControl
    {
        public VipInfoTip()
        {
            // Code sets no DataContext, so bindings use the inherited one unless the XAML sets it.
            InitializeComponent();
        }
    }
}
