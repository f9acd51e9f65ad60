/*
 * Builds paths under the current user's local application data folder, inside a PDFConverter
 * folder. It creates the requested subfolder first, so callers get a path whose directory exists,
 * but it never creates the file itself.
 */
using System;
using System.IO;

namespace PDFConverter.Tool.Utils
{
    /// <summary>
    /// 当前用户的程序数据目录（%LocalAppData%\PDFConverter）
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// 用户数据目录下的文件夹，不存在则创建
        /// </summary>
        public static string CreateFileDirectoryIfNeed(string folderName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PDFConverter", folderName);
            // CreateDirectory also creates missing parents and gives no error when the folder
            // already exists, so every call can repeat it.
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// 用户数据目录下文件夹中的文件路径
        /// </summary>
        public static string CreatUserRoleFilePath(string fileName, string folderName)
        {
            return Path.Combine(CreateFileDirectoryIfNeed(folderName), fileName);
        }
    }
}
