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
        public SIApplicationWrapper() => this.IsSingleInstance = true;

        [STAThread]
        public static void Main(string[] args) => new SIApplicationWrapper().Run(args);

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            //启动App
            App.AssociateFiles = eventArgs.CommandLine.ToArray();
            var app = new App();
            app.InitializeComponent();
            app.Run();
            base.OnStartup(eventArgs);
            return false;
        }
    }
}
