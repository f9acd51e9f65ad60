/*
 * Loads the window and copies the PasswordBox text into a PasswordInputViewModel on each change,
 * since WPF's PasswordBox.Password cannot be bound. With any other DataContext, changes are
 * ignored.
 */
using System.Windows;
using PDFConverter.ViewModel;

namespace PDFConverter.Views
{
    /// <summary>
    /// PasswordInputWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordInputWindow : Window
    {
        public PasswordInputWindow()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is PasswordInputViewModel viewModel)
            {
                viewModel.Password = PasswordBox.Password;
            }
        }
    }
}
