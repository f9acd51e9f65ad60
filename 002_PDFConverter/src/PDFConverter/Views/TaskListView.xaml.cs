/*
 * List control for conversion tasks with two bindable properties, the task collection and a
 * per-row cell template. Both default to null, since they register without metadata. Files dropped
 * on the root go to FileDropCmd as the whole DragEventArgs when the DataContext is a
 * ConvertViewModelBase; otherwise the drop is ignored.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using PDFConverter.ViewModel;

namespace PDFConverter.Views
{
    /// <summary>
    /// 转换任务列表（DataContext 为 ConvertViewModelBase，ItemsSource 为其任务列表）
    /// </summary>
    public partial class TaskListView : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(TaskListView));

        public static readonly DependencyProperty RangeCellProperty = DependencyProperty.Register(
            "RangeCell", typeof(DataTemplate), typeof(TaskListView));

        public TaskListView()
        {
            InitializeComponent();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>
        /// 每行的页码范围或密码单元格（各列表不同，为空时不显示）
        /// </summary>
        public DataTemplate RangeCell
        {
            get => (DataTemplate)GetValue(RangeCellProperty);
            set => SetValue(RangeCellProperty, value);
        }

        private void Root_Drop(object sender, DragEventArgs e)
        {
            (DataContext as ConvertViewModelBase)?.FileDropCmd.Execute(e);
        }
    }
}
