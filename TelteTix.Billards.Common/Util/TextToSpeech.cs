/*
 * Passes non-empty text to Speech.Speak until Dispose sets a volatile flag; after that every call
 * does nothing. Dispose only sets the flag, and there is no way to turn speaking back on.
 */
using TelteTix.Billards.Devices;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 语音播报
    /// </summary>
    public static class TextToSpeech
    {
        private static volatile bool _disposed;

        /// <summary>
        /// 播报一段文字；释放后不再播报
        /// </summary>
        public static void Speak(string text)
        {
            if (!_disposed && !string.IsNullOrEmpty(text))
            {
                Speech.Speak(text);
            }
        }

        /// <summary>
        /// 停止播报并释放；可重复调用
        /// </summary>
        public static void Dispose()
        {
            _disposed = true;
        }
    }
}
