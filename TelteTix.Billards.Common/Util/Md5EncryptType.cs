/*
 * Md5Manger.Md5Encrypt takes this value but gives the same hash for each member.
 */
namespace TelteTix.Billards.Common.Util
{
    /// <summary>
    /// MD5加密用途
    /// </summary>
    public enum Md5EncryptType
    {
        Normal = 0,
        Login = 1,
        Bit32 = 2
    }
}
