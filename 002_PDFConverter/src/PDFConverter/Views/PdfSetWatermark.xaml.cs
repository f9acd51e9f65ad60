using EasyPay;
using System.Windows.Controls;

namespace PDFConverter.Views
{
    /// <summary>
    /// PdfSetWatermark.xaml 的交互逻辑
    /// </summary>
    public partial class PdfSetWatermark : UserControl
    {
        public PdfSetWatermark()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Clicking this text opens the default account's purchase view, passing the watermark
        /// feature name as its message.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string message = "PDF添加水印";
            UserAccountHelper.DefaultAccount.ShowPurchaseView(message, false);
        }
    }
}
