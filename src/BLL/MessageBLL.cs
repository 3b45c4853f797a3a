/*
 * Sends one batch of WeChat consumption notices for member bills from the last 24 hours to the
 * member system. It runs only when the parameter iskt_wxxxtz is "1". It then gathers the bills,
 * the member system address, the local appid and appkey and the shop name, builds one entry per
 * bill, and posts all entries as a JSON array in a single signed request. Only when the server
 * answers Done is each bill recorded with AddSendWxMessage. Every failure is logged and ends the
 * method without rethrowing.
 */
using log4net;
using Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Utility;

namespace BLL
{
    public class MessageBLL : BaseBLL
    {
        private static readonly ILog Log = LogManager.GetLogger("THRLOG");

        public void SendMemberMessages()
        {
            //读取是否开启微信通知
            try
            {
                // A missing parameter yields null through FirstOrDefault and ?., which fails the
                // "1" test just as "0" does.
                string iskt_wxxxtz = odbcDAL.GetParm().Where(t => t.parmcode == "iskt_wxxxtz").FirstOrDefault()?.parmvalue;
                if (iskt_wxxxtz == "1")
                {
                    //获取要发送通知的消费的会员数据
                    //时间范围：前一天此刻至当前时间，时间格式2018-06-01 00:00:00
                    string dateStart = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");
                    // Both ends use the same yyyy-MM-dd HH:mm:ss format, so at 14:00 the window
                    // runs from 14:00:00 yesterday to 14:00:00 today.
                    string dateEnd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    List<SendWxTemplate> ls = odbcDAL.GetHyXf(dateStart, dateEnd);
                    if (ls.Count > 0)
                    {
                        Log.Info("开始执行发送微信通知业务");
                        Log.Info($"     有({ls.Count})张会员单据需发送");
                    }
                    else
                    {
                        return;
                    }
                    string memberserviceadress = odbcDAL.GetTerrace("memberserviceadress");
                    if (string.IsNullOrEmpty(memberserviceadress))
                    {
                        Log.Error("     找不到会员系统地址，不能发送微信通知");
                        return;
                    }
                    //获取本地appid,key
                    string appid = odbcDAL.GetLocal("appid");
                    string appkey = odbcDAL.GetLocal("appkey");
                    if (string.IsNullOrEmpty(appid) || string.IsNullOrEmpty(appkey))
                    {
                        Log.Info("     未获取到appid、appkey，不能发送微信通知");
                        return;
                    }
                    // The stored appkey is passed through Test_withkey with _ticket_key, and that
                    // result, not the stored value, signs the request.
                    appkey = PublicMethod.Test_withkey(appkey, _ticket_key);

                    string shopName = odbcDAL.GetCurrentShopName(_id_shop);
                    List<Hashtable> paramList = new List<Hashtable>();
                    //拼装发送消息参数
                    foreach (SendWxTemplate userInfo in ls)
                    {
                        // Amounts are rounded to two places before ToString, so 12.3456 becomes
                        // "12.35".
                        Hashtable param = new Hashtable()
                        {
                            { "id_hy", userInfo.id_hy },
                            { "userName", userInfo.name},
                            { "id_bill", userInfo.id},
                            { "bonus", Math.Round(userInfo.jf_yd_mxtotal,2).ToString()},
                            { "totalamount", Math.Round(userInfo.je_ys,2).ToString()},
                        };
                        //支付方式3：储值卡
                        Ts_Ls_Sk czTsls_Sk = this.odbcDAL.GetVTdLsSk(userInfo.id).ToList().Where(t => t.flag_type == "3").FirstOrDefault();
                        // When the bill has a payment line of flag_type 3, the notice reports the
                        // first such line's je_czk with msg_type 3. Otherwise it reports the bill
                        // total je_ys with msg_type 1.
                        if (czTsls_Sk != null)
                        {
                            param.Add("amount", Math.Round(Convert.ToDecimal(czTsls_Sk.je_czk), 2).ToString());
                            param.Add("msg_type", "3");
                        }
                        else
                        {
                            param.Add("amount", Math.Round(userInfo.je_ys, 2).ToString());
                            param.Add("msg_type", "1");
                        }
                        DataTable dtHy = odbcDAL.GetTbHy(userInfo.id_hy);
                        //会员卡号有则取会员卡号，没有就取电话号码
                        string cardCode = string.Empty;
                        // A non-empty card number is used first. A member without one falls back
                        // to phone, and a member with no row sends an empty cardCode.
                        if (dtHy != null && dtHy.Rows.Count > 0 && !string.IsNullOrEmpty(dtHy.Rows[0]["membercard"].ToString()))
                        {
                            cardCode = dtHy.Rows[0]["membercard"].ToString();
                        }
                        else if (dtHy != null && dtHy.Rows.Count > 0)
                        {
                            cardCode = dtHy.Rows[0]["phone"].ToString();
                        }
                        param.Add("cardCode", cardCode);
                        paramList.Add(param);
                    }
                    string jsonParam = JsonConvert.SerializeObject(paramList);

                    var parameters = new Dictionary<string, string>
                    {
                        { "id_masteruser", _id_masteruser},
                        { "id_shop", _id_shop}
                    };
                    // Only APPID, json_param and shopName are signed. sign is added after
                    // GetSignContent, so it is not part of its own input.
                    parameters.Clear();
                    parameters.Add("APPID", appid);
                    parameters.Add("json_param", jsonParam);
                    parameters.Add("shopName", shopName);
                    string sign = SignUtil.GetSignContent(parameters, appkey);
                    parameters.Add("sign", sign);
                    string url = $"{memberserviceadress}/WXMemberCard/SendTpMsg";
                    string str = string.Empty;
                    try
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();

                        int k = 0;
                        // Builds query-style text from the parameters only for the debug log; the
                        // request itself is sent by HttpUtil.Post from the dictionary.
                        foreach (KeyValuePair<string, string> kv in parameters)
                        {
                            if (k > 0)
                            {
                                sb.Append("&");
                            }
                            sb.AppendFormat("{0}={1}", kv.Key, kv.Value);
                            k++;
                        }
                        Log.Debug($"     发送微信通知请求报文：{url}?{sb.ToString()}");
                        str = HttpUtil.Post(url, parameters);
                        Log.Debug("     发送微信通知返回报文：" + str);
                    }
                    catch (System.Exception e)
                    {
                        Log.Error($"     {e}");
                        return;
                    }
                    // If the reply cannot be turned into a ServiceResult, the exception goes to
                    // the outer catch and no bill is recorded.
                    ServiceResult sendResult = JsonConvert.DeserializeObject<ServiceResult>(str);
                    if (sendResult.State == ServiceState.Done)
                    {
                        Log.Info("     微信通知发送成功");
                        // Every bill in the batch is recorded at once because the single answer
                        // covers the whole array; on any other state, none are recorded.
                        foreach (SendWxTemplate userInfo in ls)
                        {
                            odbcDAL.AddSendWxMessage(userInfo.id);
                        }
                    }
                    Log.Info("执行发送微信通知业务结束");
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }
    }
}
