/*
 * Polls the business server for the number of online retail orders and, when automatic acceptance
 * is on, downloads and imports them into the local order tables. The count and link state go into
 * the thread_run section of the POS ini. For each downloaded head that is new and paid, the head
 * goes into td_ls_dd_1, its lines (completed from local shop items) go into td_ls_dd_2, and
 * UpdateState reports the order to the server. Heads that already exist are only reported again. A
 * failed line insert deletes the head, and the stored count is lowered by the number of orders
 * accepted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Model;
using System.Windows.Forms;
using log4net;
using Utility;

namespace BLL
{
    public class OrderBLL : BaseBLL
    {
        private static readonly ILog Log = LogManager.GetLogger("THRLOG");
        /// <summary>
        /// 线上订单业务(多线程)
        /// </summary>
        public void QueryLsddCountNew()
        {
            try
            {
                #region 网上订单数量
                // The same order type is sent with both the count and the list query, so both
                // cover the same kind of order.
                string orderType = "1";   //订单类型（线上零售型订单），必需；

                Dictionary<string, string> dicParam = new Dictionary<string, string>
                {
                    { "id_masteruser", _id_masteruser },
                    { "id_shop", _id_shop },
                    { "id_user", _id_user },
                    { "order_type", orderType }
                };

                // Signs the four fields above with _ticket; sign is added last, so it is not
                // signed itself.
                dicParam.Add("sign", SignUtil.SignRequest(dicParam, _ticket));

                string url_method = string.Format("http://{0}/LsService/QueryLsddCountNew", _busin_url);

                if (string.IsNullOrEmpty(_busin_url))
                {
                    Log.Error("     未找到服务器地址...");
                    return;
                }

                string _jsonResult = string.Empty;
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
                    Log.Debug(string.Format("     获取网上订单条数请求报文：{0}?{1}", url_method, sb.ToString()));
                    _jsonResult = HttpUtil.Post(url_method, dicParam);
                    Log.Debug("     获取网上订单条数返回报文：" + _jsonResult);
                }
                catch (Exception e)
                {
                    // Logs the exception followed by the URL and returns before the ini is
                    // written, so the previous link state stays.
                    Log.Error(e + url_method);
                    return;
                }
                ServiceResult _sr = JsonConvert.DeserializeObject<ServiceResult>(_jsonResult);
                // The defaults 0 and empty text remain when the state is not Done or Data is null,
                // and a count of 0 also skips auto acceptance below.
                var countJson = new { count = 0, time = "" };
                if (_sr.State == ServiceState.Done && _sr.Data != null)
                {
                    countJson = JsonConvert.DeserializeAnonymousType(_sr.Data.ToString(), countJson);
                }

                string linkstate = "false";
                if (_sr.State == ServiceState.Done)
                {
                    linkstate = "true";
                }
                // linkservice is "true" only for Done, and run receives the time field of the
                // reply.
                _pos_ini.SetValue("thread_run", "linkservice", linkstate);
                _pos_ini.SetValue("thread_run", "lsddcount", countJson.count.ToString());
                _pos_ini.SetValue("thread_run", "run", countJson.time);
                _pos_ini.SetValue("thread_run", "linkservice_info", _sr.Message);

                // Auto acceptance needs a positive count and the local is_auto_wlddjd setting to
                // be exactly "1".
                string lsdd_flag_autojieshou = odbcDAL.GetLocal("is_auto_wlddjd");
                if (countJson.count > 0 && lsdd_flag_autojieshou == "1")
                {
                    Log.Info("网上订单业务：开始自动接单，条数" + countJson.count);

                    Dictionary<String, String> dic_lsdd_2 = new Dictionary<String, String>();
                    dic_lsdd_2.Add("id_masteruser", _id_masteruser);
                    dic_lsdd_2.Add("id_shop", _id_shop);
                    dic_lsdd_2.Add("id_user", _id_user);

                    // The list query spans a fixed start up to 23:59:59 of the current day, so it
                    // covers every order through the end of today.
                    dic_lsdd_2.Add("rq_begin", "2016-01-01 00:00:00");
                    dic_lsdd_2.Add("rq_end", DateTime.Now.ToString("yyyy-MM-dd") + " 23:59:59");

                    dic_lsdd_2.Add("flag_jdtype", "auto");
                    dic_lsdd_2.Add("order_type", orderType);

                    dic_lsdd_2.Add("sign", SignUtil.SignRequest(dic_lsdd_2, _ticket));

                    url_method = string.Format("http://{0}/LsService/QueryLsddList", _busin_url);
                    string _jsonResult1 = string.Empty;
                    try
                    {
                        _jsonResult1 = Utility.HttpUtil.Post(url_method, dic_lsdd_2);
                    }
                    catch (Exception e)
                    {
                        // A network failure marks the link as down, while a parse failure below
                        // keeps it up, since the server did answer.
                        _pos_ini.SetValue("thread_run", "linkservice", "false");
                        _pos_ini.SetValue("thread_run", "linkservice_info", e.Message);
                        Log.Error("网上订单业务：下载网上订单网络连接错误 ,错误信息：" + e.Message);
                        return;
                    }
                    Td_Ls_Dd tdlsdd = new Td_Ls_Dd();
                    try
                    {
                        ServiceResult _sr1 = Utility.JsonConvert.DeserializeObject<ServiceResult>(_jsonResult1);
                        // Data is parsed again as a Td_Ls_Dd with head and body lists; a null Data
                        // throws here and lands in the catch.
                        tdlsdd = Utility.JsonConvert.DeserializeObject<Td_Ls_Dd>(_sr1.Data.ToString());
                    }
                    catch (Exception e)
                    {
                        _pos_ini.SetValue("thread_run", "linkservice", "true");
                        _pos_ini.SetValue("thread_run", "linkservice_info", e.Message);
                        Log.Error("网上订单业务：网上订单订单转换数据错误 ,错误信息：" + e.Message);
                        return;
                    }
                    // Logs the head and line counts of the whole download; lines are matched to
                    // their head later by id_bill.
                    Log.Info("网上订单业务：下载订单成功，表头条数" + tdlsdd.head.Count + " 表体条数" + tdlsdd.body.Count);

                    // Counts orders whose head and lines were both inserted, whatever UpdateState
                    // returns.
                    int jdcount = 0;

                    foreach (Td_Ls_Dd_1 head in tdlsdd.head)
                    {
                        int lsdd1cCount = odbcDAL.GetLsdd1cCount(head.id);
                        int lsdd1Count = odbcDAL.GetLsdd1Count(head.id);
                        // An order already in either local table is not inserted again; only its
                        // state is pushed to the server again.
                        if (lsdd1cCount > 0 || lsdd1Count > 0)
                        {
                            Log.Info("网上订单业务：订单已经存在" + head.dh);
                            Log.Info("网上订单业务：正在更新订单");
                            if (!UpdateState(_id_masteruser, _id_shop, _id_user, head.id, head.bm_djlx, _ticket, _busin_url))
                            {
                                Log.Error("更新网上订单失败");
                            }
                            else
                            {
                                Log.Info("更新网上订单成功");
                            }
                            continue;
                        }
                        // The payment check compares magnitudes. With je_ys 50 and je_pay 30 the
                        // order is skipped (50 > 30); with 50 and 50 it is accepted; a je_pay of 0
                        // is skipped too. WD030 orders pass whatever was paid.
                        decimal hdje = Math.Abs(head.je_ys);
                        decimal zfje = Math.Abs(head.je_pay);
                        if (hdje > zfje || zfje == 0)
                        {
                            if (head.bm_djlx != "WD030")
                            {
                                Log.Info("网上订单业务：订单" + head.dh + "未付款或未付完款不自动接单，应收金额" + head.je_ys + " 支付金额" + head.je_pay);
                                continue;
                            }
                        }
                        //获取表体数据
                        List<Td_Ls_Dd_2> tdlsdd2 = tdlsdd.body.Where(t => t.id_bill == head.id).ToList();

                        Log.Debug("网上订单业务：开始导入td_ls_dd_1");
                        Log.Debug("检验是否存在列名：fs_wl_mc");
                        // The local table fields are read for every order, and any column missing
                        // locally is put into the exclusion list passed to Add.
                        DataTable tableFields = odbcDAL.GetTableFields();
                        bool isExist = tableFields.Columns.Contains("fs_wl_mc");
                        System.Text.StringBuilder notIn = new StringBuilder();
                        if (!isExist)
                        {
                            notIn.Append("fs_wl_mc");
                            Log.Debug("数据库不存在列名：fs_wl_mc，不导入该列数据，请及时升级云POS");
                        }
                        if (!tableFields.Columns.Contains("candao_bz"))
                        {
                            notIn.Append(",");
                            notIn.Append("candao_bz");
                            Log.Debug("数据库不存在列名：candao_bz，不导入该列数据，请及时升级云POS");
                        }
                        // A result above 0 counts as a successful head insert, and only then are
                        // the lines imported.
                        if (this.odbcDAL.Add(head, "td_ls_dd_1", notIn.ToString()) > 0)
                        {
                            foreach (Td_Ls_Dd_2 dd2 in tdlsdd2)
                            {
                                // Lines whose shop item is found locally take its id_kcsp, barcode
                                // and dw; lines with no match keep what the server sent.
                                Tb_Shopsp sp = odbcDAL.GetShopsps(dd2.id_shopsp).FirstOrDefault();
                                if (sp != null)
                                {
                                    dd2.id_kcsp = sp.id_kcsp;
                                    dd2.barcode = sp.barcode;
                                    dd2.dw = sp.dw;
                                }
                            }

                            Log.Debug("网上订单业务：开始导入td_ls_dd_2");
                            if (this.odbcDAL.AddRange(tdlsdd2, "td_ls_dd_2") > 0)
                            {
                                Log.Info("网上订单业务：当前订单" + head.dh + "接单成功，正在确认订单");
                                if (!UpdateState(_id_masteruser, _id_shop, _id_user, head.id, head.bm_djlx, _ticket, _busin_url))
                                {
                                    Log.Error("确认网上订单失败");
                                }
                                else
                                {
                                    Log.Info("确认网上订单成功");
                                }
                                jdcount++;
                            }
                            else
                            {
                                Log.Error("网上订单业务：td_ls_dd_2导入失败id" + head.id + " td_ls_dd_1数据回滚");
                                // Removes the head inserted above, so no head is left without its
                                // lines.
                                odbcDAL.DeleteLsdd(head.id);
                            }
                        }
                        else
                        {
                            Log.Error("网上订单业务：插入td_ls_dd_1失败，td_ls_dd_2不再插入");
                        }
                    }
                    // Lowers the published count by the orders accepted in this run, so 5 pending
                    // with 3 accepted writes 2. Existing, unpaid and failed orders still count.
                    _pos_ini.SetValue("thread_run", "lsddcount", (countJson.count - jdcount).ToString());
                    Log.Info("网上接单业务处理完成");
                }
                #endregion
            }
            catch (Exception ex)
            {
                Log.Info(ex.Message);
            }
        }

        /// <summary>
        /// 更新网上订单
        /// </summary>
        /// <returns></returns>
        private bool UpdateState(string id_masteruser, string id_shop, string id_user, string id, string bm_djlx, string ticket, string urlservice)
        {
            #region 网上订单状态
            string optype = string.Empty;

            // Maps the order type to the operation sent: completed for the first six types and
            // confirmok for the next three. Any other type leaves op_type empty and is still
            // posted.
            switch (bm_djlx)
            {
                case "WD001": //普通外卖单
                case "WD002": //预约外卖单
                case "WD007": //外卖无座位单
                case "WD030": //网单直销单
                case "WD009": //线上即配
                case "WD020": //线上自提
                    optype = "completed";
                    break;
                case "WD003": //送货上门
                case "WD004": //预约单
                case "WD005": //集体订单
                    optype = "confirmok";
                    break;
            }
            #endregion
            #region 上传网上订单状态
            Dictionary<string, string> dicParam = new Dictionary<string, string>
            {
                { "id_masteruser", id_masteruser },
                { "id_shop", id_shop },
                { "id_user", id_user },
                { "id", id },
                { "op_type", optype }
            };

            // Signs the five fields above with the ticket passed in, and sign is added after them.
            dicParam.Add("sign", SignUtil.SignRequest(dicParam, ticket));

            string url_method = string.Format("http://{0}/LsService/ChangeLsddStateOperat", urlservice);

            string jsonResult = string.Empty;
            try
            {
                jsonResult = Utility.HttpUtil.Post(url_method, dicParam);
            }
            catch (Exception e)
            {
                Log.Error("网上订单业务：更新网上订单错误：" + e.Message);
                return false;
            }
            ServiceResult my_result = Utility.JsonConvert.DeserializeObject<ServiceResult>(jsonResult);
            // Only Done returns true, and any other state logs the server message. A post failure
            // returns false, while an unreadable reply throws to the caller, whose outer catch
            // handles it.
            if (my_result.State == ServiceState.Done)
            {
                return true;
            }
            else
            {
                Log.Error(my_result.Message);
                return false;
            }
            #endregion
        }
    }
}
