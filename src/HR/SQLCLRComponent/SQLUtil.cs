using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SoldeVex.ZentaRa.Product.HR.SQLCLRComponent.SQLUtil
{
    /// <summary>
    /// Payroll amounts kept encrypted as text: AES-256 (CBC) under the SHA-256 of the key, the
    /// random IV in front of the cipher text, all in base64.
    /// </summary>
    public class SQLUtil
    {
        /// <summary>
        /// Encrypts value with key. Null or empty stays as it is.
        /// </summary>
        public static string SEN(string value, string key)
        {
            if (string.IsNullOrEmpty(value)) return value;
            using (var aes = Create(key))
            using (var buffer = new MemoryStream())
            {
                buffer.Write(aes.IV, 0, aes.IV.Length);
                using (var crypto = new CryptoStream(buffer, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var plain = Encoding.UTF8.GetBytes(value);
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(buffer.ToArray());
            }
        }

        /// <summary>
        /// Decrypts what SEN wrote with the same key. Null or empty stays as it is.
        /// </summary>
        public static string SDE(string value, string key)
        {
            if (string.IsNullOrEmpty(value)) return value;
            var data = Convert.FromBase64String(value);
            using (var aes = Create(key))
            {
                var iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

        private static Aes Create(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
