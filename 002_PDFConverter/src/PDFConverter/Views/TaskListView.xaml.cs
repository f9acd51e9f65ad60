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

        public TaskListView()
        {
            InitializeComponent();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        private void Root_Drop(object sender, DragEventArgs e)
        {
            (DataContext as ConvertViewModelBase)?.FileDropCmd.Execute(e);
        }
    }
}
