/*
 * Code-behind for a dialog content control whose close button closes the HandyControl Dialog that
 * hosts it.
 */
using System.Windows;
using System.Windows.Controls;

namespace EasyPay.Control
{
    /// <summary>
    /// SubscribeControl.xaml 的交互逻辑
    /// </summary>
    public partial class SubscribeControl : UserControl
    {
        public SubscribeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing when the control's direct parent is not a Dialog.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            (Parent as HandyControl.Controls.Dialog)?.Close();
        }
    }
}
