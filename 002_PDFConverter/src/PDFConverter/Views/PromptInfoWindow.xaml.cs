using System.Windows;
using System.Windows.Input;

namespace PDFConverter.Views
{
    /// <summary>
    /// PromptInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PromptInfoWindow : Window
    {
        public PromptInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parameterless constructor keeps the XAML text. This one replaces it with the given
        /// message.
        /// </summary>
        public PromptInfoWindow(string info)
        {
            InitializeComponent();
            this.TbPromptInfo.Text = info;
        }

        /// <summary>
        /// The close element and OK both just close the window; neither sets DialogResult.
        /// </summary>
        private void Close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
