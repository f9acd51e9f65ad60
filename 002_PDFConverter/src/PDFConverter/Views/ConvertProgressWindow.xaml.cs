/*
 * Code-behind of a progress window that only loads its XAML; no progress is set here.
 */
using System.Windows;

namespace PDFConverter.Views
{
    /// <summary>
    /// ConvertProgressWindow.xaml 的交互逻辑（进度 0~1，完成时为 100）
    /// </summary>
    public partial class ConvertProgressWindow : Window
    {
        public ConvertProgressWindow()
        {
            InitializeComponent();
        }
    }
}
