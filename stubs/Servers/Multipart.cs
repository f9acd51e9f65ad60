// Part of the stand-in servers: reads a multipart/form-data upload (the conversion client's file and fields).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Servers
{
    public sealed class Multipart
    {
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();

        public string FileName { get; private set; }

        public byte[] File { get; private set; }

        public static Multipart Parse(byte[] body, string contentType)
        {
            var boundary = Regex.Match(contentType ?? string.Empty, "boundary=\"?([^\";]+)\"?").Groups[1].Value;
            if (boundary.Length == 0)
            {
                throw new FormatException("not a multipart upload");
            }
            var result = new Multipart();
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                start += delimiter.Length;
                int next = IndexOf(body, delimiter, start);
                if (next < 0)
                {
                    break;
                }
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                var headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int dataStart = headerEnd + 4, dataLength = next - 2 - dataStart; // part data ends with CRLF
                var data = new byte[Math.Max(dataLength, 0)];
                Array.Copy(body, dataStart, data, 0, data.Length);
                var name = Regex.Match(headers, "name=\"?([^\";\r\n]+)\"?").Groups[1].Value;
                var fileName = Regex.Match(headers, "filename\\*=(?:utf-8'')?([^\";\r\n]+)", RegexOptions.IgnoreCase); // the UTF-8 name, when there
                fileName = fileName.Success ? fileName : Regex.Match(headers, "filename=\"?([^\";\r\n]+)\"?", RegexOptions.IgnoreCase);
                if (fileName.Success)
                {
                    result.FileName = Uri.UnescapeDataString(fileName.Groups[1].Value);
                    result.File = data;
                }
                else
                {
                    result.Fields[name] = Encoding.UTF8.GetString(data);
                }
                start = next;
            }
            return result;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
