/*
 * Holds three separate helpers: a network availability check, a wrapper that turns CodeScanner
 * results into codes, and a QR code PNG writer. The scanner is used by calling StartDevice, then
 * polling GetDecodeString until it returns a non-empty value other than "-2", then calling
 * CloseDevice.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using QRCoder;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// 网络状态、扫码设备和二维码图片
    /// </summary>
    public static class InternetState
    {
        /// <summary>
        /// 本机是否有可用的网络连接
        /// </summary>
        public static bool IsConnectedInternet()
        {
            try
            {
                // Reports whether any network interface is up; it does not test whether ApiUrl is
                // reachable. An exception counts as offline.
                return NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 打开扫码设备；-2 为设备没有连接
        /// </summary>
        public static int StartDevice()
        {
            return TelteTix.Billards.Devices.CodeScanner.Open() ? 0 : -2;
        }

        /// <summary>
        /// 读取扫码设备解码的内容：""为还没有扫到，"-2"为设备没有打开
        /// </summary>
        public static string GetDecodeString()
        {
            if (!TelteTix.Billards.Devices.CodeScanner.IsOpen)
            {
                return "-2";
            }
            // A null read becomes "", so callers can tell "nothing scanned yet" apart from "-2".
            return TelteTix.Billards.Devices.CodeScanner.Read() ?? "";
        }

        /// <summary>
        /// 关闭扫码设备；没有打开时什么也不做
        /// </summary>
        public static void CloseDevice()
        {
            TelteTix.Billards.Devices.CodeScanner.Close();
        }

        /// <summary>
        /// 生成二维码图片（程序目录下 qrcode 文件夹中的 PNG），返回图片路径
        /// </summary>
        public static string CreateCode_Simple(string content)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "qrcode");
            Directory.CreateDirectory(folder);
            // Millisecond time plus six hex characters of a new GUID keeps two codes made in the
            // same millisecond from sharing a name. Files are never removed here.
            string path = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + Guid.NewGuid().ToString("N").Substring(0, 6) + ".png");
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(content, QRCodeGenerator.ECCLevel.Q))
            {
                // Error correction level Q and 8 pixels per module.
                File.WriteAllBytes(path, new PngByteQRCode(data).GetGraphic(8));
            }
            return path;
        }
    }
}
