/*
 * Single static helper that reverses a Base64-plus-XOR encoding using a UTF-8 key.
 */
using System;
using System.Text;

namespace Utility
{
    public static class PublicMethod
    {
        /// <summary>
        /// 用密钥还原数据库中保存的加密文本（Base64 后按密钥异或）；不是加密文本时抛出异常
        /// </summary>
        public static string Test_withkey(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text);
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            for (int i = 0; i < data.Length; i++)
            {
                // The key repeats: with a 3-byte key, data index 4 is XORed with key index 1 (4 %
                // 3), and XOR applied twice restores the byte.
                data[i] ^= keyBytes[i % keyBytes.Length];
            }
            return Encoding.UTF8.GetString(data);
        }
    }
}
