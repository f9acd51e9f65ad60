/*
 * Code-behind of a feedback window that only loads its XAML layout.
 */
using System.Windows;

namespace PDFConverter.Views
{
    /// <summary>
    /// FeedBackControl.xaml 的交互逻辑
    /// </summary>
    public partial class FeedBackControl : Window
    {
        public FeedBackControl()
        {
            InitializeComponent();
        }
    }
}
