using GalaSoft.MvvmLight.Command;
using PDFConverter.API;
using PDFConverter.Enums;
using System;
using System.IO;
using System.Text;

namespace PDFConverter.Models
{
    public class ConvertTaskModel : BaseTaskModel
    {
        private string password;

        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; OnPropertyChanged(nameof(Password)); }
        }


        private ConvertType convertType;

        /// <summary>
        /// 转换类型
        /// </summary>
        public ConvertType ConvertType
        {
            get { return convertType; }
            set { convertType = value; OnPropertyChanged(nameof(ConvertType)); }
        }

        private ConvertAPIBase Converter { get; set; }

        protected string APIUrl { get; set; } 

        public ConvertTaskModel(string sourcePath) :base(sourcePath)
        {
        }

        /// <summary>
        /// The finalizer detaches the three handlers that Execute attached to the converter.
        /// </summary>
        ~ConvertTaskModel()
        {
            if (Converter != null)
            {
                Converter.OnConvertProcessChanged -= OnConvertProcessChanged;
                Converter.OnConvertCompleted -= OnConvertCompleted;
                Converter.OnConvertFailed -= OnConvertFailed;
                Converter = null;
            }
        }

        /// <summary>
        /// Every progress report also forces the state to Executing. The id argument is not used.
        /// </summary>
        protected virtual void OnConvertProcessChanged(int id, float process)
		{
            ExecuteState = ExecuteState.Executing;
            ExecuteProgress = process;
		}

		protected virtual void OnConvertCompleted(int id, string targetPath)
        {
            TargetPath = targetPath;
            ExecuteState = ExecuteState.Succeed;
            // The setter clamps 100 to 1, so the stored progress is 1 and the display shows "100".
            ExecuteProgress = 100;
        }

        protected virtual void OnConvertFailed(int id, string failedReason)
        {
            ExecuteState = ExecuteState.Failed;
            ExecuteFailedReason = failedReason;
        }

        internal override void Execute()
        {
            // Only tasks queued through Wait() are converted. Any other state returns without
            // changes.
            if (ExecuteState != ExecuteState.Waiting)
            {
                return;
            }
            ExecuteState = ExecuteState.Waiting;

            string withoutExtension = Path.GetFileNameWithoutExtension(SourcePath);
			
			string saveExtension = GetSaveExtension();
            // A null or empty extension or save path marks the task Failed. A missing arg type
            // throws instead.
            if(string.IsNullOrEmpty(saveExtension))
			{
                ExecuteState = ExecuteState.Failed;
                return;
			}
            
            string savePath = GetSavePath();
            if (string.IsNullOrEmpty(savePath))
            {
                ExecuteState = ExecuteState.Failed;
                return;
            }

            if (!Directory.Exists(savePath))
            {
                Directory.CreateDirectory(savePath);
            } 
            string argType = GetArgType();
            if(string.IsNullOrEmpty(argType))
			{
                throw new ArgumentNullException();
			}
            PDFConvertArg convertArg = new PDFConvertArg()
            {
                FileNameWithoutExtension = withoutExtension,
                FileFullPath = SourcePath,
                ConvertURL = APIUrl,
                TaskID = TaskId,
                Arg_Type = argType,
                SavePath = savePath,
                Password = Password,
                OutPutExtension = saveExtension.TrimStart('.')
            };
            // For example, source "report" with extension "docx" or ".docx" gives
            // "<savePath>\report.docx".
            TargetPath = Path.Combine(savePath, $"{withoutExtension}.{saveExtension.TrimStart('.')}");
            switch (convertType)
            {
                case ConvertType.PDF2Image:
                    // Image output can be several files, so the target is the folder rather than a
                    // single file.
                    TargetPath= savePath;
                    Converter = new PDF2ImageConverter(convertArg);
                    break;
                case ConvertType.PDFEncrypt:
                    // The global password replaces the per-file one only when it is checked and
                    // non-empty.
                    if (App.Locator.PDFEncrypt.IsPasswordChecked && !string.IsNullOrEmpty(App.Locator.PDFEncrypt.GlobalPassword))
                    {
                        convertArg.Password = App.Locator.PDFEncrypt.GlobalPassword;
                    }
                    Converter = new PDFEncrypter(convertArg);
                    break;
                case ConvertType.PDFDecrypt:
                    Converter = new PDFDecrypter(convertArg);
                    break;
                case ConvertType.PDFAddWatermark:
                    convertArg.waterSetModel = App.Locator.PDFAddWaterMark.WaterToolModel;
                    Converter = new PDFWaterMark(convertArg);
                    break;
                default:
                    Converter = new PDFConvertAPI(convertArg);
                    break;
            }
            // Handlers are attached before Convert() so that no event raised during it is missed.
            Converter.OnConvertProcessChanged += OnConvertProcessChanged;
            Converter.OnConvertCompleted += OnConvertCompleted;
            Converter.OnConvertFailed += OnConvertFailed;
            Converter.Convert();
        }

        internal override void LoadAttributes()
        {
        }

        /// <summary>
        /// The base hooks return null, which makes Execute fail. Subclasses must override all
        /// three.
        /// </summary>
        protected virtual string GetSavePath()
        {
            return null;
        }

        protected virtual string GetSaveExtension()
        {
            return null;
        }

        protected virtual string GetArgType()
        {
            return null;
        }
    }
}
