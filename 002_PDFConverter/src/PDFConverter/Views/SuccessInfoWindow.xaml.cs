using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace PDFConverter.Views
{
    /// <summary>
    /// SuccessInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SuccessInfoWindow : Window
    {
        public SuccessInfoWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// After one second the window fades from full opacity to invisible over 0.2 seconds, then
        /// closes.
        /// </summary>
        public void StartCloseTimer()
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += TimerTick;//追加执行的方法
            timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // Stopping the timer and unhooking the handler makes it fire only once.
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();//停止计时器
            timer.Tick -= TimerTick;//避免反复追加执行的方法
            // The fade always starts at 1, whatever the current opacity.
            DoubleAnimation doubleAnimation = new DoubleAnimation(
                1,
                0,
                new Duration(TimeSpan.FromSeconds(0.2)));

            //动画结束再关闭窗口，否则动画看不见
            doubleAnimation.Completed += (s, a) => Close();

            //this是控件  最好是将对象作用到根元素
            BeginAnimation(UIElement.OpacityProperty, doubleAnimation);
        }


    }
}
