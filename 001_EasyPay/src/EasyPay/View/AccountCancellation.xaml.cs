using EasyPay.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EasyPay.View
{
    /// <summary>
    /// AccountCancellation.xaml 的交互逻辑
    /// </summary>
    public partial class AccountCancellation : UserControl
    {
        public AccountCancellation()
        {
            InitializeComponent();
            // The phrase shown is the same resource string the user must type to confirm.
            tbPhrase.Text = LanguageHelper.GetValue("AccountCancellationContent14");
        }

        private void DoCancellation(object sender, RoutedEventArgs e)
        {
            // The typed text must match the phrase exactly, case included; otherwise the click
            // does nothing.
            if (tbConfirm.Text == LanguageHelper.GetValue("AccountCancellationContent14"))
            {
                try
                {
                    DoCancellation();
                }
                catch (Exception)
                {

                }
            }
        }

        private void DoCancellation()
        {
        }


    }
}
