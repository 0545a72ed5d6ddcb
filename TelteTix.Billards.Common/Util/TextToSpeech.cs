namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 语音播报
    /// </summary>
    public static class TextToSpeech
    {
        /// <summary>
        /// 停止播报并释放；可重复调用
        /// </summary>
        public static void Dispose()
        {
        }
    }
}
