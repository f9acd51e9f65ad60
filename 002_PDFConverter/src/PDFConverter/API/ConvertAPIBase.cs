/*
 * Base for all converters. Convert runs the subclass's Run on a thread-pool task and turns the
 * outcome into events carrying Arg.TaskID, so every event fires off the UI thread. Subclasses
 * report progress from 0 to 1 through ReportProgress and may choose an output file with
 * GetTargetPath.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace PDFConverter.API
{
    /// <summary>
    /// 转换器基类：Convert() 在后台线程执行，进度为 0~1
    /// </summary>
    public abstract class ConvertAPIBase
    {
        /// <summary>
        /// There is one source per instance. After Cancel the token stays cancelled, so later
        /// Convert calls on this object report neither completion nor failure.
        /// </summary>
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();

        protected ConvertAPIBase(PDFConvertArg arg)
        {
            Arg = arg;
        }

        protected PDFConvertArg Arg { get; }

        public event Action<int, float> OnConvertProcessChanged;

        public event Action<int, string> OnConvertCompleted;

        public event Action<int, string> OnConvertFailed;

        public void Convert()
        {
            var token = cancellation.Token;
            Task.Run(() =>
            {
                try
                {
                    ReportProgress(0);
                    var targetPath = Run(token);
                    // A Run that returns or throws after Cancel is silenced, so a cancelled task
                    // raises no final event.
                    if (!token.IsCancellationRequested)
                    {
                        OnConvertCompleted?.Invoke(Arg.TaskID, targetPath);
                    }
                }
                catch (Exception e)
                {
                    if (!token.IsCancellationRequested)
                    {
                        OnConvertFailed?.Invoke(Arg.TaskID, e.Message);
                    }
                }
            });
        }

        public void Cancel()
        {
            cancellation.Cancel();
        }

        /// <summary>
        /// 执行转换，返回输出路径
        /// </summary>
        protected abstract string Run(CancellationToken token);

        protected void ReportProgress(float process)
        {
            OnConvertProcessChanged?.Invoke(Arg.TaskID, process);
        }

        /// <summary>
        /// 输出文件路径；与源文件相同时加上后缀，不覆盖源文件
        /// </summary>
        protected string GetTargetPath(string suffix)
        {
            var target = Path.Combine(Arg.SavePath, Arg.FileNameWithoutExtension + "." + Arg.OutPutExtension);
            // Example: SavePath out, name a and extension pdf give out\a.pdf. If the source is
            // also out\a.pdf (full paths, case ignored), suffix _encrypted gives
            // out\a_encrypted.pdf.
            if (string.Equals(Path.GetFullPath(target), Path.GetFullPath(Arg.FileFullPath), StringComparison.OrdinalIgnoreCase))
            {
                target = Path.Combine(Arg.SavePath, Arg.FileNameWithoutExtension + suffix + "." + Arg.OutPutExtension);
            }
            return target;
        }
    }
}
