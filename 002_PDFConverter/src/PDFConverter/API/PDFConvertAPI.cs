/*
 * Converts by sending the whole source file in a multipart POST to Arg.ConvertURL and writing the
 * response body as the output file. Progress moves to 0.1 once the request is built and to 0.9
 * after a success status.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace PDFConverter.API
{
    /// <summary>
    /// 通过转换服务器转换：上传源文件，保存返回的文件
    /// </summary>
    public class PDFConvertAPI : ConvertAPIBase
    {
        /// <summary>
        /// Shared by all instances; a single request may run up to ten minutes before it times out.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

        public PDFConvertAPI(PDFConvertArg arg) : base(arg)
        {
        }

        protected override string Run(CancellationToken token)
        {
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new ByteArrayContent(File.ReadAllBytes(Arg.FileFullPath)), "file", Path.GetFileName(Arg.FileFullPath));
                content.Add(new StringContent(Arg.Arg_Type ?? string.Empty), "type");
                content.Add(new StringContent(Arg.OutPutExtension ?? string.Empty), "target");
                content.Add(new StringContent(Arg.Password ?? string.Empty), "password");
                ReportProgress(0.1f);
                using (var response = Client.PostAsync(Arg.ConvertURL, content, token).GetAwaiter().GetResult())
                {
                    var body = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    // The body is read before the status check so that a server error message can
                    // be shown.
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new InvalidOperationException(FailedReason(body) ?? response.ReasonPhrase);
                    }
                    ReportProgress(0.9f);
                    // This path does not use GetTargetPath, and WriteAllBytes replaces any file
                    // already at that path.
                    var targetPath = Path.Combine(Arg.SavePath, Arg.FileNameWithoutExtension + "." + Arg.OutPutExtension);
                    File.WriteAllBytes(targetPath, body);
                    return targetPath;
                }
            }
        }

        private static string FailedReason(byte[] body)
        {
            try
            {
                // Uses the msg field of a JSON body. A non-JSON body or a missing msg gives null,
                // and the caller then falls back to the HTTP reason phrase.
                return (string)JObject.Parse(System.Text.Encoding.UTF8.GetString(body))["msg"];
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
