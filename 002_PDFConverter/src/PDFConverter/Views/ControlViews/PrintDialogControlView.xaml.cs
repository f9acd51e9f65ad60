using System.Windows;
using System.Windows.Controls;

namespace PDFConverter.Views.ControlViews
{
    /// <summary>
    /// PrintDialogControlView.xaml 的交互逻辑
    /// </summary>
    public partial class PrintDialogControlView : Border
    {
        /// <summary>
        /// Dialog body derived from Border. The constructor only loads the XAML content.
        /// </summary>
        public PrintDialogControlView()
        {
            InitializeComponent();
        }

    }
}
