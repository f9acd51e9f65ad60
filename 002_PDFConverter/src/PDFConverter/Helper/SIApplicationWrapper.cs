using System;
using System.Linq;
using Microsoft.VisualBasic.ApplicationServices;

namespace PDFConverter.Helper
{
    /// <summary>
    /// app入口类，用于确保app是单例模式，并且可以唤起
    /// </summary>
    public class SIApplicationWrapper : WindowsFormsApplicationBase
    {
        /// <summary>
        /// A second launch does not start a new process; its command line is handed to
        /// OnStartupNextInstance in the running one.
        /// </summary>
        public SIApplicationWrapper() => this.IsSingleInstance = true;

        [STAThread]
        public static void Main(string[] args) => new SIApplicationWrapper().Run(args);

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            //启动App
            App.AssociateFiles = eventArgs.CommandLine.ToArray();
            var app = new App();
            app.InitializeComponent();
            // Blocks until the WPF app exits. Returning false afterwards stops the base class from
            // running its own message loop.
            app.Run();
            base.OnStartup(eventArgs);
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            //再次启动：唤起主窗口，新传入的文件走首次启动的路径
            var args = eventArgs.CommandLine.ToArray();
            // Window state and activation must be touched on the WPF dispatcher thread.
            App.Current.Dispatcher.Invoke(() =>
            {
                var window = App.Current.MainWindow;
                if (window.WindowState == System.Windows.WindowState.Minimized)
                {
                    window.WindowState = System.Windows.WindowState.Normal;
                }
                window.Activate();
                App.AssociateFiles = args;
                App.OpenAssociateFiles(App.AssociateFiles);
            });
        }
    }
}
