// Stand-in of MetaCore's network helpers: the signature of requests to the object storage.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Baidu.Meta.MCK.MetaCore
{
    public static class NetUtils
    {
        /// <summary>An authorization string "bce-auth-v1/ak/timestamp/1800//signature" (HMAC-SHA256 of method and URL).</summary>
        public static string GetBaiduAuthentication(string accessKeyId, string secretAccessKey, string url, string method)
        {
            string prefix = "bce-auth-v1/" + accessKeyId + "/" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + "/1800";
            using var signingKey = new HMACSHA256(Encoding.UTF8.GetBytes(secretAccessKey ?? ""));
            string key = Hex(signingKey.ComputeHash(Encoding.UTF8.GetBytes(prefix)));
            using var signer = new HMACSHA256(Encoding.UTF8.GetBytes(key));
            string signature = Hex(signer.ComputeHash(Encoding.UTF8.GetBytes((method ?? "").ToUpperInvariant() + "\n" + url)));
            return prefix + "//" + signature;
        }

        private static string Hex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
