/*
 * Encrypts and decrypts text with DES and carries the ciphertext as uppercase hexadecimal. Both
 * directions build the cipher the same way from one key string, so text decrypts only with the key
 * that encrypted it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AppRole
{
    public class Jiami
    {
        /// <summary>
        /// DES加密，返回十六进制字符串
        /// </summary>
        /// <param name="text">明文</param>
        /// <param name="key">8位密钥</param>
        /// <returns></returns>
        public string Encrypt(string text, string key)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            byte[] result = Create(key).CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
            // BitConverter gives "AB-01"-style output, and removing the dashes leaves two
            // uppercase hex digits per byte, so bytes 0xAB and 0x01 become "AB01".
            return BitConverter.ToString(result).Replace("-", "");
        }

        /// <summary>
        /// DES解密，不是Encrypt生成的密文会抛出异常
        /// </summary>
        /// <param name="text">十六进制密文</param>
        /// <param name="key">8位密钥</param>
        /// <returns></returns>
        public string Decrypt(string text, string key)
        {
            // Every two hex characters become one byte; the integer division drops an odd trailing
            // character, and a non-hex pair makes Convert.ToByte throw FormatException.
            byte[] data = new byte[text.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
            }
            byte[] result = Create(key).CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
            return Encoding.UTF8.GetString(result);
        }

        /// <summary>
        /// 用密钥作为Key和IV
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private DES Create(string key)
        {
            DES des = new DESCryptoServiceProvider();
            // The key must have exactly 8 characters, since ASCII gives one byte each and DES
            // takes 8 key bytes; otherwise the Key setter throws. Reusing those bytes as the IV
            // makes Encrypt and Decrypt agree.
            des.Key = Encoding.ASCII.GetBytes(key);
            des.IV = des.Key;
            return des;
        }
    }
}
