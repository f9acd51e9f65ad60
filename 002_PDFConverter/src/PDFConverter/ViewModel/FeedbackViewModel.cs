using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Controls;
using PDFConverter.Tool;
using PDFConverter.Views;
using System.Net.Http;
using System.Windows;
using static PDFConverter.Utils.Utils;

namespace PDFConverter.ViewModel
{
    /// <summary>
    /// 反馈页VM
    /// </summary>
    public class FeedbackViewModel : ViewModelBase
    {
        /// <summary>
        /// The error flags drive the form's validation display and are recomputed on each submit.
        /// </summary>
        private string feedbackContent;
        private string feedbackEmail;
        private bool feedbackContentIsError;
        private bool feedbackEmailIsError;
        /// <summary>
        /// 反馈内容
        /// </summary>
        public string FeedbackContent { get => feedbackContent; set => Set(ref feedbackContent, value); }

        /// <summary>
        /// 反馈邮箱
        /// </summary>
        public string FeedbackEmail { get => feedbackEmail; set => Set(ref feedbackEmail, value); }
        /// <summary>
        /// 提交命令
        /// </summary>
        public RelayCommand<PDFConverter.Views.FeedBackControl> SubmitCommand { get; set; }
        public FeedbackViewModel()
        {
            SubmitCommand = new RelayCommand< PDFConverter.Views.FeedBackControl>(Submit);
        }
        /// <summary>
        /// 邮箱有错误
        /// </summary>
        public bool FeedbackEmailIsError { get => feedbackEmailIsError; set => Set(ref feedbackEmailIsError, value); }
        /// <summary>
        /// 反馈内容有错误
        /// </summary>
        public bool FeedbackContentIsError { get => feedbackContentIsError; set => Set(ref feedbackContentIsError, value); }
        /// <summary>
        /// 提交方法
        /// </summary>
        void Submit(PDFConverter.Views.FeedBackControl feedbackWindow)
        {
            //校验邮箱
            FeedbackEmailIsError = string.IsNullOrEmpty(FeedbackEmail) || !IsEmail(FeedbackEmail);
            //校验反馈内容
            FeedbackContentIsError = string.IsNullOrEmpty(FeedbackContent);
            // Both flags are set before returning, so email and content errors show together.
            if (FeedbackEmailIsError || FeedbackContentIsError)
                return;
            // The post runs synchronously, and the UI waits for the result.
            if (HttpCline.UserFeedBackPostMsg(FeedbackContent, FeedbackEmail))
            {
                HandyControl.Controls.MessageBox.Success("提交成功");
                // The fields are cleared only on success. After a failure the user's input is kept
                // for a retry.
                FeedbackContent = "";
                FeedbackEmail = "";
                feedbackWindow.Close();
                return;
            }
            System.Windows.MessageBox.Show("提交失败，请稍后重试");
        }
    }
}
