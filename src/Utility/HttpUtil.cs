/*
 * Three WebClient helpers, each with a fresh client per call. Two of them post a form or JSON and
 * return the reply as text, and the third downloads a file and reports failure as false.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace Utility
{
    /// <summary>
    /// HTTP 请求
    /// </summary>
    public static class HttpUtil
    {
        /// <summary>
        /// 表单提交
        /// </summary>
        public static string Post(string url, Dictionary<string, string> param)
        {
            // UploadValues takes a NameValueCollection and sends the pairs URL-encoded as an
            // application/x-www-form-urlencoded body.
            NameValueCollection values = new NameValueCollection();
            foreach (KeyValuePair<string, string> kv in param)
            {
                values.Add(kv.Key, kv.Value);
            }
            using (WebClient client = new WebClient())
            {
                // The reply is decoded as UTF-8 whatever charset the server declares; an error
                // status throws WebException.
                return Encoding.UTF8.GetString(client.UploadValues(url, "POST", values));
            }
        }

        /// <summary>
        /// 提交JSON文本
        /// </summary>
        public static string Post(string url, string json)
        {
            using (WebClient client = new WebClient())
            {
                // Encoding sets both how json becomes bytes and how the reply is decoded.
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString(url, "POST", json);
            }
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        public static bool DownLoad(string url, string path)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, path);
                }
                return true;
            }
            catch
            {
                // Any failure, whether a bad url, the network or an unwritable path, becomes false
                // with the cause dropped.
                return false;
            }
        }
    }
}
