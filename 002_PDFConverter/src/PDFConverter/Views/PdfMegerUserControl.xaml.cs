using PDFConverter.ViewModel;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace PDFConverter.Views
{
    /// <summary>
    /// PdfMegerUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class PdfMegerUserControl : UserControl
    {
        public PdfMegerUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rejects any typed input containing a non-digit. Pasted text does not raise
        /// PreviewTextInput and is not filtered here.
        /// </summary>
        private void TxtEachPageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
