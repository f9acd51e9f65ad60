using GalaSoft.MvvmLight;
using PDFConverter.Views;
using System.IO;
using System.Windows;
using GalaSoft.MvvmLight.Command;

namespace PDFConverter.ViewModel
{
    public class PasswordInputViewModel : ViewModelBase
    {
        private string _password;
        private FileInfo _fileInfo;

        /// <summary>
        /// Return true to let the window close. Return false to keep it open so the user can try
        /// again.
        /// </summary>
        public delegate bool PasswordInputSureDelegate(FileInfo fileInfo, string password);

        public PasswordInputSureDelegate SureDelegate { get; set; }

        public RelayCommand<PasswordInputWindow> CancelCommand { get; set; }
        public RelayCommand<PasswordInputWindow> SureCommand { get; set; }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                Set(() => Password, ref _password, value);
            }
        }



        public FileInfo FileInfo
        {
            get
            {
                return _fileInfo;
            }
            set
            {
                Set(() => FileInfo, ref _fileInfo, value);
            }
        }

        public PasswordInputViewModel()
        {
            CancelCommand = new RelayCommand<PasswordInputWindow>(Cancel);
            SureCommand = new RelayCommand<PasswordInputWindow>(Sure);
        }

        public void Cancel(PasswordInputWindow window)
        {
            window.Close();
        }

        /// <summary>
        /// An empty or null password does nothing and leaves the window open. If no delegate is
        /// set, result stays true and the window closes without any check.
        /// </summary>
        public void Sure(PasswordInputWindow window)
        {
            if (string.IsNullOrEmpty(Password))
            {
                return;
            }
            bool result = true;
            if (SureDelegate != null)
            {
                result = SureDelegate.Invoke(FileInfo, Password);
            }
            if (result)
            {
                window.Close();
            }

        }
    }
}
