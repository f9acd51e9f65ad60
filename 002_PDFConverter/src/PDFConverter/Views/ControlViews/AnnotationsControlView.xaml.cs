using System.Windows.Controls;

namespace PDFConverter.Views.ControlViews
{
    /// <summary>
    /// AnnotationsControlView.xaml 的交互逻辑
    /// </summary>
    public partial class AnnotationsControlView : UserControl
    {
        public AnnotationsControlView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These properties pass straight through to the currentText box, so callers read and write
        /// its live text, caret position and font.
        /// </summary>
        public string Text 
        { 
            get => currentText.Text;
            set => currentText.Text = value;
        }
        public int SelectionStart
        {
            get => currentText.SelectionStart;
            set=> currentText.SelectionStart = value;
        }

        /// <summary>
        /// Declared without override, this hides the inherited FontSize; only access through this
        /// type reaches the text box.
        /// </summary>
        public double FontSize
        {
            get => currentText.FontSize;
            set => currentText.FontSize = value;
        }

        public System.Windows.Media.FontFamily FontFamily
        {
            get => currentText.FontFamily;
            set => currentText.FontFamily = value;
        }
    }
}
