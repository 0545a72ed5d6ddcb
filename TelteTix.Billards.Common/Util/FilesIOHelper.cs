/*
 * Reads a whole text file, or writes text as UTF-8 without a byte order mark. Write opens and
 * truncates or appends as the FileMode argument decides.
 */
using System.IO;
using System.Text;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 文本文件读写
    /// </summary>
    public static class FilesIOHelper
    {
        public static string Read(string path)
        {
            return File.ReadAllText(path);
        }

        public static void Write(string path, string content, FileMode mode)
        {
            // FileMode.Append is accepted only with FileAccess.Write, which is the access used
            // here.
            using (FileStream fs = new FileStream(path, mode, FileAccess.Write))
            using (StreamWriter writer = new StreamWriter(fs, new UTF8Encoding(false)))
            {
                writer.Write(content);
            }
        }
    }
}
