using System.Windows;
using System.Windows.Controls;

namespace PDFConverter.Views.ControlViews
{
    /// <summary>
    /// TipsControlView.xaml 的交互逻辑
    /// </summary>
    public partial class TipsControlView : UserControl
    {
        public TipsControlView(string tip)
        {
            InitializeComponent();
            // The tip is appended as one TextBlock after any children TipsPanel already has.
            TipsPanel.Children.Add(new TextBlock() { Text = tip });
        }
    }
}
