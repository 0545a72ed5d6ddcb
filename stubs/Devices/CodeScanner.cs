namespace TelteTix.Billards.Devices
{
    /// <summary>
    /// Stand-in for the code scanner: it opens, reports connected and has scanned nothing until it is closed.
    /// </summary>
    public static class CodeScanner
    {
        public static bool IsOpen { get; private set; }

        public static bool Open()
        {
            IsOpen = true;
            return true;
        }

        /// <summary>
        /// The code scanned since the last read; null when nothing was scanned.
        /// </summary>
        public static string Read()
        {
            return null;
        }

        public static void Close()
        {
            IsOpen = false;
        }
    }
}
