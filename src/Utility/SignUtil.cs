/*
 * Builds the request signature; SignRequest is GetSignContent with the ticket as the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Utility
{
    /// <summary>
    /// 请求签名：参数按名称排序拼成 name=value&amp;...&amp;key=密钥，取MD5（大写十六进制）
    /// </summary>
    public static class SignUtil
    {
        public static string SignRequest(IDictionary<string, string> parameters, string ticket)
        {
            return GetSignContent(parameters, ticket);
        }

        public static string GetSignContent(IDictionary<string, string> parameters, string key)
        {
            StringBuilder sb = new StringBuilder();
            // Ordinal order puts capitals first, so "APPID" sorts before "appid"; values are
            // appended raw, not URL-encoded.
            foreach (KeyValuePair<string, string> kv in parameters.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                sb.Append(kv.Key).Append('=').Append(kv.Value).Append('&');
            }
            sb.Append("key=").Append(key);
            using (MD5 md5 = MD5.Create())
            {
                // For example, {b:2, a:1} with key k hashes "a=1&b=2&key=k"; the dashes are
                // removed from the hex, giving 32 uppercase characters.
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()))).Replace("-", "");
            }
        }
    }
}
