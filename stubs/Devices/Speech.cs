using log4net;

namespace TelteTix.Billards.Devices
{
    /// <summary>
    /// Stand-in for the speech synthesiser: the text it is given is written to the log.
    /// </summary>
    public static class Speech
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Speech));

        public static void Speak(string text)
        {
            _log.Info("speak: " + text);
        }
    }
}
