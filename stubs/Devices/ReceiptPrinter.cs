using System;
using System.IO;
using System.Text;

namespace TelteTix.Billards.Devices
{
    /// <summary>
    /// Stand-in for the receipt printer: each slip's text is written to a new file in the given folder.
    /// </summary>
    public static class ReceiptPrinter
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Prints a slip and returns the path of the file that holds it.
        /// </summary>
        public static string Print(string folder, string text)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt");
                File.WriteAllText(path, text, Encoding.UTF8);
                return path;
            }
        }
    }
}
