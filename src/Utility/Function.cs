/*
 * Encrypts text with DES into Base64 and appends raw bytes to a file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utility
{
    public static class Function
    {
        private const string DesKey = "Tc#2015k";

        /// <summary>
        /// DES 加密（密钥与向量均为 DesKey），结果为 Base64
        /// </summary>
        public static string Encrypt(string text, EncryptType type)
        {
            // DES needs an 8-byte key and IV, so DesKey must stay eight ASCII characters; because
            // the same bytes serve as both, equal inputs always give equal output.
            byte[] key = Encoding.ASCII.GetBytes(DesKey);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform encryptor = des.CreateEncryptor(key, key))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        /// <summary>
        /// 把字节追加到文件末尾（文件不存在时新建）
        /// </summary>
        public static void BytesToFile(byte[] bytes, string path)
        {
            // Each call opens, appends and closes the file; FileMode.Append allows only write
            // access, hence FileAccess.Write.
            using (FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write))
            {
                fs.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
