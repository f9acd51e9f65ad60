/*
 * Attached property that tags a TabItem with the ConvertType it stands for. MainWindow reads it to
 * select tabs and to choose the command argument.
 */
using System.Windows;
using PDFConverter.Enums;

namespace PDFConverter.Helper
{
    /// <summary>
    /// TabItem 附加的功能类型
    /// </summary>
    public static class TabItemAttach
    {
        /// <summary>
        /// Elements with no value set report PDFSplit, the default.
        /// </summary>
        public static readonly DependencyProperty ConvertTypeProperty = DependencyProperty.RegisterAttached(
            "ConvertType", typeof(ConvertType), typeof(TabItemAttach), new PropertyMetadata(ConvertType.PDFSplit));

        public static ConvertType GetConvertType(DependencyObject obj) => (ConvertType)obj.GetValue(ConvertTypeProperty);

        public static void SetConvertType(DependencyObject obj, ConvertType value) => obj.SetValue(ConvertTypeProperty, value);
    }
}
