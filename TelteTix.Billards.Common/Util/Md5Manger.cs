/*
 * Hashes the UTF-8 bytes of the text with MD5 and returns lowercase hex. The type argument is
 * never read, and null is hashed as the empty string.
 */
using System.Security.Cryptography;
using System.Text;

namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// MD5加密：每种用途都得到同一个32位小写十六进制串，因此登录、交班和仓库登录比对的是同一个密码哈希
    /// </summary>
    public static class Md5Manger
    {
        public static string Md5Encrypt(string text, Md5EncryptType type)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder sb = new StringBuilder(32);
                foreach (byte b in hash)
                {
                    // "x2" gives two lowercase hex digits per byte, so the 16-byte hash becomes 32
                    // characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
