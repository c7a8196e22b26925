// Stand-in of the app's hashing helper (Baidu.VR.Cryptography.MD5).
using System.Text;

namespace Baidu.VR.Cryptography
{
    public static class MD5
    {
        /// <summary>Lower-case hex MD5 of the text's UTF-8 bytes.</summary>
        public static string Sum(string text)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""));
            return System.Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
