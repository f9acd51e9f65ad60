using GalaSoft.MvvmLight.Messaging;
using GoogleAnalysis.Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PDFConverter.Views
{
    /// <summary>
    /// PdfDocumentsUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class PdfDocumentsUserControl : UserControl
    {
        /// <summary>
        /// Shared instance, created when the type is first initialized.
        /// </summary>
        public static PdfDocumentsUserControl Instance = new PdfDocumentsUserControl();
        public PdfDocumentsUserControl()
        {
            InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (editCheckBox.IsChecked == true)
            {
                AnalysisServices.SendDataBuriedPoint("PDF-编辑页面-编辑");
                // Edit mode opens the toolbar row and color column; unchecking collapses both to
                // zero.
                this.toolGrid.Height = new GridLength(40);
                this.colorGrid.Width = new GridLength(255);
            }
            else
            {
                this.toolGrid.Height = new GridLength(0);
                this.colorGrid.Width = new GridLength(0);
            }
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton selectedRadio = sender as RadioButton;
            // Rebuilds the brush from the radio button's Background text, so each color radio
            // needs a solid color Background whose string form ColorConverter can parse.
            this.color_picker.SelectedBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(selectedRadio.Background.ToString()));
        }

        private void penNum_ValueChanged(object sender, HandyControl.Data.FunctionEventArgs<double> e)
        {
            // Recipients must register for double messages with the "PenNum" token to receive
            // this.
            Messenger.Default.Send<double>(this.penNum.Value, "PenNum");
        }

        private void fontNum_ValueChanged(object sender, HandyControl.Data.FunctionEventArgs<double> e)
        {
            // Sent with the "FontNum" token, so it reaches only recipients registered under that
            // token.
            Messenger.Default.Send<double>(this.fontNum.Value, "FontNum");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.radioSelect.IsChecked = true;
            this.penRadio.IsChecked = true;
            this.penNum.Value = 5;
            this.fontNum.Value = 12;
        }
    }
}
