using Microsoft.VisualBasic.ApplicationServices;

namespace PDFConverter.Helper
{
    /// <summary>
    /// app入口类，用于确保app是单例模式，并且可以唤起
    /// </summary>
    public class SIApplicationWrapper : WindowsFormsApplicationBase
    {
        public SIApplicationWrapper() => this.IsSingleInstance = true;

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            //启动App
            base.OnStartup(eventArgs);
            return false;
        }
    }
}
