/*
 * Asks the business server for the number of unread notices and publishes the answer in the
 * thread_run section of the POS ini. The request carries id_masteruser and id_shop plus a
 * signature over them, and the reply's state also sets the linkservice flag. A failed post only
 * logs and leaves the ini untouched; other exceptions are logged at Info level.
 */
using System;
using System.Collections.Generic;
using Model;
using Utility;
using log4net;

namespace BLL
{
    public class NotifyBLL : BaseBLL
    {
        private static readonly ILog Log = LogManager.GetLogger("THRLOG");

        /// <summary>
        /// 获取未读推送消息条数(调用服务)(多线程)
        /// </summary>
        public void GetUnReadNotifyCountNew()
        {
            try
            {
                #region 调用服务器获取通知条数
                Dictionary<string, string> dicParam = new Dictionary<string, string>
                {
                    { "id_masteruser", _id_masteruser },
                    { "id_shop", _id_shop }
                };

                // Signs the two fields above with _ticket; sign is added last, so it is not signed
                // itself.
                dicParam.Add("sign", SignUtil.SignRequest(dicParam, _ticket));

                string url_method = string.Format("http://{0}/SystemService/GetUnReadNotifyCountNew", _busin_url);
                // The address is checked after the URL is formatted, so an empty _busin_url only
                // produces an unused URL before the return.
                if (string.IsNullOrEmpty(_busin_url))
                {
                    Log.Error("     未找到服务器地址...");
                    return;
                }
                string jsonResult = string.Empty;
                try
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    int k = 0;
                    foreach (KeyValuePair<string, string> kv in dicParam)
                    {
                        if (k > 0)
                        {
                            sb.Append("&");
                        }
                        sb.AppendFormat("{0}={1}", kv.Key, kv.Value);
                        k++;
                    }
                    Log.Debug(string.Format("     查找消息条数请求报文：{0}?{1}", url_method, sb.ToString()));
                    jsonResult = HttpUtil.Post(url_method, dicParam);
                    Log.Debug("     查找消息条数返回报文：" + jsonResult);
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("     {0}", e));
                    return;
                }
                ServiceResult my_result = JsonConvert.DeserializeObject<ServiceResult>(jsonResult);
                // Serves as the template for DeserializeAnonymousType. count stays empty text when
                // the state is not Done or Data is null, and that empty text is what gets written
                // to messagecount.
                var countJson = new { count = "" };
                if (my_result.State == ServiceState.Done && my_result.Data != null)
                {
                    countJson = JsonConvert.DeserializeAnonymousType(my_result.Data.ToString(), countJson);
                }

                string linkstate = "false";
                if (my_result.State == ServiceState.Done)
                {
                    linkstate = "true";
                }
                // linkservice is "true" only for Done, and both info keys take the server message
                // whatever the state.
                _pos_ini.SetValue("thread_run", "linkservice", linkstate); //网络状态
                _pos_ini.SetValue("thread_run", "linkservice_info", my_result.Message);

                _pos_ini.SetValue("thread_run", "messagecount", countJson.count);
                _pos_ini.SetValue("thread_run", "messagecount_info", my_result.Message);
                #endregion
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
            }

        }
    }
}
