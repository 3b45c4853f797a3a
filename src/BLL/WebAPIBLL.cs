/*
 * Synchronizes a point-of-sale store database with a remote EDI server by posting JSON over HTTP.
 * Every request reuses one BinaryData envelope. The constructor fills in the tenant, shop and
 * machine identifiers, and each public method then rewrites Mode, DataProcess, Body and Length
 * before serializing it. Init loads a full zip package, but only when the local pay and shop
 * tables are empty. Request and Receive ask for incremental base data and apply it, Send stages
 * business records in temp tables, checks their totals and uploads them page by page, and Resend
 * uploads a history date range. Incoming XML tables go first into "_tmp" tables and are then
 * merged into the real tables.
 */
using Model;
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using Utility;
using MQDataService;
using System.IO;
using System.Configuration;
using System.Threading;

namespace BLL
{
  public class WebAPIBLL : BaseBLL
  {
    /// <summary>
    /// Shared request envelope that every method mutates. Fields a method does not reset carry into
    /// later requests; for example, the MessageId set by Receive stays on the envelope for later
    /// Send calls.
    /// </summary>
    private BinaryData tp = new BinaryData();

    public WebAPIBLL()
    {
      // Identity fields come from BaseBLL; _id_shop fills AllowKey, Branch and BranchID, and
      // _id_lszd fills both From and ValidCode.
      tp.DataBase = _id_cyuser;  //租户交易账号
      tp.Extension = "zip";
      tp.AllowKey = _id_shop;//客户端标识
      tp.Branch = _id_shop;//门店编号
      tp.ClientName = Utility.SystemInfoUtil.GetMachineName();
      tp.Version = "V4.11";
      tp.From = _id_lszd;
      tp.Mode = "query";
      tp.BranchID = _id_shop;//门店编号
      tp.ValidCode = _id_lszd;//授权码
      tp.MAC = _mac;//MAC地址
    }

    /// <summary>
    /// Runs only on an empty database: if either the pay table or the shop table already has rows,
    /// it returns true without contacting the server. Otherwise it asks for a full package and
    /// polls until the server reports "Done".
    /// </summary>
    public bool Init()
    {
      try
      {
        if (odbcDAL.GetPayCount() > 0 || odbcDAL.GetShopspCount() > 0)
        {
          return true;
        }

        Log.Info("开始调用初始化...");
        LoadUtil.Show();
        tp.Mode = "init";
        tp.DataProcess = "xml";
        List<object> list = new List<object>();
        // Every configured receive table is sent with nlast "0", so each table is requested from
        // its start; a null table name is sent as "".
        foreach (var td in odbcDAL.GetProjectReceive())
        {
          list.Add(new
          {
            tableName = td.table_name ?? "",
            fieldName = "nlast",
            nlast = "0"
          });
        }
        string nlastJson = JsonConvert.SerializeObject(list);
        tp.Body = Encoding.UTF8.GetBytes(nlastJson);
        if (tp.Body != null)
        {
          tp.Length = tp.Body.Length;
        }
        // The request is serialized once, so every poll sends the same bytes.
        string initRequestJson = JsonConvert.SerializeObject(tp);
        ServiceResult result = new ServiceResult();
        // 1800 polls with a 2-second sleep between them come to 3600 seconds (about an hour), plus
        // request time.
        for (int i = 1; i <= 1800; i++)//轮询请求1小时
        {
          Log.Info(string.Format("     等待服务器产生包({0})...", i));
          result = JsonConvert.DeserializeObject<ServiceResult>(HttpUtil.Post(_edi_url + "/api/mqs/init", initRequestJson));
          // The loop breaks only on an exact "Done". After the last attempt, result holds the
          // final reply, which the case-insensitive check below judges.
          if (result.State == "Done")
          {
            break;
          }
          else
          {
            System.Threading.Thread.Sleep(2000);
          }
        }
        if (result != null)
        {
          if (result.State.Equals("Done", StringComparison.OrdinalIgnoreCase))
          {
            return DoInit(result);
          }
          else
          {
            return false;
          }
        }
        else
        {
          return false;
        }
      }
      catch (Exception ex)
      {
        Log.Error("初始化数据异常：" + ex.Message);
        return false;
      }
      finally
      {
        // Runs on every exit, including the early return that comes before Show was called.
        LoadUtil.Hide();
      }
    }

    /// <summary>
    /// Downloads the package from the URL in result.Data to edi\init.zip and extracts it into
    /// edi\temp. Each XML file in that folder is then imported. Returns true even when no XML file
    /// is present.
    /// </summary>
    private bool DoInit(ServiceResult result)
    {
      CreateTempDirectory();
      string zipPath = AppDomain.CurrentDomain.BaseDirectory + "edi\\init.zip";
      string tempPath = AppDomain.CurrentDomain.BaseDirectory + "edi\\temp";
      if (!HttpUtil.DownLoad(result.Data.ToString(), zipPath)) { Log.Info("     初始化包下载失败"); return false; }
      ZipHelper.ExeAllDeComp(zipPath, tempPath);
      DirectoryInfo tempDir = new DirectoryInfo(tempPath);
      foreach (var fi in tempDir.GetFiles())
      {
        // Only files whose extension ends with "xml" are loaded; other extracted files are
        // ignored.
        if (!fi.Extension.EndsWith("json", StringComparison.OrdinalIgnoreCase) &&
          fi.Extension.EndsWith("xml", StringComparison.OrdinalIgnoreCase))
        {
          DataSet ds = XmlUtil.ConvertXMLFileToDataSet(fi.FullName);
          Log.Info("     正在执行XML数据导入到临时表...");
          foreach (DataTable dt in ds.Tables)
          {
            // Each XML table lands in a table named after it plus "_tmp", for example "shopsp"
            // into "shopsp_tmp".
            odbcDAL.AddRange(dt.TableName + "_tmp", dt, true, true);
          }
          List<Ts_Project_Receive> list = odbcDAL.GetProjectReceive();
          Log.Info("     正在执行从临时表导入正式表...");
          // The merge runs once per XML file over every configured table, moving rows from temp
          // into the target according to im_from and im_filter.
          foreach (var td in list)
          {
            odbcDAL.InsertOrUpdate(td.table_name, td.im_from, td.im_filter);
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Posts the current nlast of each configured table to /api/mqs/send in "query" mode; Receive
    /// later fetches from /api/mqs/get. Returns true only when the reply state is "Done", ignoring
    /// case.
    /// </summary>
    public bool Request()
    {
      try
      {
        Log.Info("开始向服务器发送基本数据请求...");
        tp.Mode = "query";
        tp.DataProcess = "xml";
        List<object> list = new List<object>();
        foreach (var td in odbcDAL.GetProjectReceive())
        {
          // A null nlast is sent as "".
          string nlast = odbcDAL.GetNlast(td.table_name);
          list.Add(new
          {
            tableName = td.table_name ?? "",
            fieldName = "nlast",
            nlast = nlast ?? ""
          });
        }
        string nlastJson = JsonConvert.SerializeObject(list);
        tp.Body = Encoding.UTF8.GetBytes(nlastJson);
        if (tp.Body != null)
        {
          tp.Length = tp.Body.Length;
        }
        string requestJson = JsonConvert.SerializeObject(tp);
        string url = _edi_url + "/api/mqs/send";
        ServiceResult result = JsonConvert.DeserializeObject<ServiceResult>(HttpUtil.Post(url, requestJson));
        if (result != null)
        {
          if (result.State.Equals("Done", StringComparison.OrdinalIgnoreCase))
          {
            Log.Info("     向服务器发送基本数据请求成功");
            return true;
          }
          else
          {
            Log.Error("     请求返回：" + result.Message);
            return false;
          }
        }
        else
        {
          Log.Error("     向服务器发送基本数据请求失败：" + url);
          return false;
        }
      }
      catch (Exception ex)
      {
        Log.Error("     向服务器发送基本数据请求异常：" + ex.Message);
        return false;
      }
    }

    public void Receive()
    {
      try
      {
        Log.Info("开始接收服务器的基本数据...");
        tp.Mode = "query";
        tp.DataProcess = "xml";
        string requestJson = JsonConvert.SerializeObject(tp);
        string result = HttpUtil.Post(_edi_url + "/api/mqs/get", requestJson);
        // The server signals "no package" with the literal text "null", which is checked before
        // deserializing.
        if (result == "null")
        {
          Log.Info("     没有数据包下载");
          return;
        }
        BinaryData package = JsonConvert.DeserializeObject<BinaryData>(result);
        if (package == null)
        {
          Log.Info("     没有数据包下载");
          return;
        }
        // A package with no body or a zero length is neither imported nor removed from the server;
        // only the end message is logged.
        if (package.Body != null && package.Length > 0)
        {
          Log.Info("     数据包下载成功, MessageId：" + package.MessageId + "，Lenth：" + package.Length);
          if (package.DataProcess.Equals("xml", StringComparison.OrdinalIgnoreCase))
          {
            // An xml body is GZip-compressed UTF-8 XML and goes through the same temp-then-merge
            // import as DoInit.
            byte[] tpBytes = GZipUtil.Decompress(package.Body);
            DataSet ds = XmlUtil.ConvertXMLToDataSet(Encoding.UTF8.GetString(tpBytes));
            Log.Info("     正在执行XML数据导入到临时表...");
            foreach (DataTable dt in ds.Tables)
            {
              odbcDAL.AddRange(dt.TableName + "_tmp", dt, true, true);
            }
            List<Ts_Project_Receive> list = odbcDAL.GetProjectReceive();
            Log.Info("     正在执行从临时表导入正式表...");
            foreach (var td in list)
            {
              odbcDAL.InsertOrUpdate(td.table_name, td.im_from, td.im_filter);
            }
          }
          else if (package.DataProcess.Equals("json", StringComparison.OrdinalIgnoreCase))
          {
            byte[] tpBytes = GZipUtil.Decompress(package.Body);
            string info = Encoding.UTF8.GetString(tpBytes);
          }
          // Removal is requested for any package with a body, whatever its DataProcess, so the
          // server does not deliver it again.
          tp.Mode = "Remove";
          tp.MessageId = package.MessageId;

          //移除服务器的数据包
          result = HttpUtil.Post(_edi_url + "/api/mqs/remove", JsonConvert.SerializeObject(tp));
          // An empty reply from the remove call is logged as a receive error.
          if (!string.IsNullOrEmpty(result))
          {
            ServiceResult remove = JsonConvert.DeserializeObject<ServiceResult>(result);
            if (remove.State.Equals("Done", StringComparison.OrdinalIgnoreCase))
            {
              Log.Info("     移除服务器的基本数据成功");
            }
            else
            {
              Log.Error("     移除服务器的基本数据失败");
            }
          }
          else
          {
            Log.Error("     接收服务器的基本数据异常");
          }
        }
        Log.Info("接收服务器的基本数据结束");
      }
      catch (Exception ex)
      {
        Log.Error("     接收服务器的基本数据异常：" + ex.Message);
      }
    }

    public bool Send()
    {
      try
      {
        // The mirror image of Init's guard: with both base tables empty there is nothing to
        // upload, and the method reports success.
        if (odbcDAL.GetShopspCount() <= 0 && odbcDAL.GetPayCount() <= 0)
        {
          return true;
        }

        Log.Info("开始向服务器发送业务数据...");
        int uploadDelay;
        // A missing or unparsable UploadDelay leaves 0, which makes the cutoff now. With a delay
        // of 60 at 10:05:00, only records up to 10:04:00 qualify.
        int.TryParse(ConfigurationManager.AppSettings["UploadDelay"], out uploadDelay);
        DateTime date = DateTime.Now;
        date = date.AddSeconds(-uploadDelay);
        string end_time = date.ToString("yyyy-MM-dd HH:mm:ss");
        int tmpTotal = odbcDAL.GetLs1Count(end_time);
        if (tmpTotal <= 0)
        {
          Log.Info("     没有业务数据上传");
          return true;
        }
        // A missing or empty UploadLimit falls back to 500 records per page.
        string uploadLimit = ConfigurationManager.AppSettings["UploadLimit"];
        if (string.IsNullOrEmpty(uploadLimit))
        {
          uploadLimit = "500";
        }
        int limit;
        int.TryParse(uploadLimit, out limit);
        // Ceiling division: 1201 records with a limit of 500 give (1201 + 499) / 500 = 3 pages.
        int page = (tmpTotal + limit - 1) / limit;
        bool flag = false;
        for (int i = 0; i < page; i++)
        {
          if (tmpTotal > limit)
          {
            Log.Info(string.Format("     单据记录数超过最大上传条数，开始第{0}次上传", i + 1));
          }
          // -2 is the failure code from clearing the upload temp tables; each page starts from
          // empty temp tables.
          if (odbcDAL.DeleteDataTmp() == -2)
          {
            Log.Info("     清空上传数据的临时表出错");
            return false;
          }
          // No page index is passed. Between pages, DoSend runs the Delete...ExistsTmp calls on
          // the source tables before the next page is staged.
          int td_ls_1_row = odbcDAL.AddLs1Tmp(end_time, limit);
          // A zero row count in any staging step aborts the whole upload with false.
          if (td_ls_1_row <= 0)
          {
            Log.Info("     插入数据到td_ls_1_tmp出错");
            return false;
          }
          Log.Debug(string.Format("     td_ls_1_tmp记录条数({0})", td_ls_1_row));
          int td_ls_sk_row = odbcDAL.AddSkTmp();
          if (td_ls_sk_row <= 0)
          {
            Log.Info("     插入数据到td_ls_sk_tmp出错");
            return false;
          }
          Log.Debug(string.Format("     td_ls_sk_tmp记录条数({0})", td_ls_sk_row));
          int td_ls_2_row = odbcDAL.AddLs2Tmp();
          if (td_ls_2_row <= 0)
          {
            Log.Info("     插入数据到td_ls_2_tmp出错");
            return false;
          }
          Log.Debug(string.Format("     td_ls_2_tmp记录条数({0})", td_ls_2_row));

          decimal td_ls_1_je = 0;
          decimal td_ls_2_je = 0;
          decimal sk_je = 0;
          decimal je = 0;
          DataTable dt_td_ls_1_total = odbcDAL.GetLs1TmpTotal();
          if (dt_td_ls_1_total != null && dt_td_ls_1_total.Rows.Count > 0)
          {
            // Column 0 of the header total is the goods amount and column 1 is the receivable
            // amount. If no total row comes back, both stay 0.
            td_ls_1_je = Convert.ToDecimal(dt_td_ls_1_total.Rows[0][0]);
            je = Convert.ToDecimal(dt_td_ls_1_total.Rows[0][1]);
          }
          DataTable dt_td_ls_2_total = odbcDAL.GetLs2TmpTotal();
          if (dt_td_ls_2_total != null && dt_td_ls_2_total.Rows.Count > 0)
          {
            td_ls_2_je = Convert.ToDecimal(dt_td_ls_2_total.Rows[0][0]);
          }
          // The header goods amount must equal the detail total once both are rounded to 7
          // decimals; otherwise the page is not sent.
          if (Math.Round(td_ls_1_je, 7) != Math.Round(td_ls_2_je, 7))
          {
            Log.Info("     临时明细表总金额:" + td_ls_2_je + "不等于表头商品总金额:" + td_ls_1_je);
            return false;
          }

          DataTable dt_td_ls_sk_total = odbcDAL.GetSkTmpTotal();
          if (dt_td_ls_sk_total != null && dt_td_ls_sk_total.Rows.Count > 0)
          {
            sk_je = Convert.ToDecimal(dt_td_ls_sk_total.Rows[0][0]);
          }
          // The header receivable amount must likewise equal the summed payment amount.
          if (Math.Round(je, 7) != Math.Round(sk_je, 7))
          {
            Log.Info("     临时收款表金额汇总: " + sk_je + "不等于表头应收金额:" + je);
            return false;
          }

          Log.Debug("     临时表传输数据记录验证完成");
          List<Ts_Project_Send> list = odbcDAL.GetProjectSend();
          // The DataSet name becomes the root element of the uploaded XML.
          DataSet ds = new DataSet() { DataSetName = "CYDATA" };
          foreach (var td in list)
          {
            // One table is added per configured send table and named after it; DoSend reads the
            // tables named td_ls_sk, td_ls_2 and td_ls_1.
            DataTable dt = odbcDAL.GetTmpDataTable(td.table_name);
            dt.TableName = td.table_name;
            ds.Tables.Add(dt);
          }
          // The loop stops at the first failed page, and that result is returned; earlier pages
          // stay uploaded.
          flag = DoSend(ds);
          if (!flag)
          {
            break;
          }
        }
        return flag;
      }
      catch (Exception ex)
      {
        Log.Error("     向服务器发送业务数据异常：" + ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Builds XML from a copy of the tables and uploads it GZip-compressed in "update" mode. On
    /// success in normal mode, it also moves the staged records locally and deletes them from the
    /// source tables.
    /// </summary>
    private bool DoSend(DataSet ds, bool resend = false)
    {
      DataSet copyDs = new DataSet();
      foreach (DataTable item in ds.Tables)
      {
        DataTable dt = item.Clone();
        // DateTime columns in the copy become string columns, so the imported dates are written as
        // the text from conversion to string rather than in DataSet's XML date format.
        foreach (DataColumn dc in dt.Columns)
        {
          if (dc.DataType == typeof(DateTime))
          {
            dc.DataType = typeof(string);
          }
        }
        DataRow[] rows = item.Select();
        for (int i = 0; i < rows.Length; i++)
        {
          dt.ImportRow(rows[i]);
        }
        dt.TableName = item.TableName;
        copyDs.Tables.Add(dt);
      }
      string returnxml = "<?xml version=\"1.0\" standalone=\"yes\"?>" + copyDs.GetXml();
      if (string.IsNullOrEmpty(returnxml))
      {
        Log.Error("     上传单据失败，请检查业务数据！");
        return false;
      }

      tp.DataProcess = "xml";
      tp.Mode = "update";
      // Length is the compressed byte count, not the length of the XML text.
      tp.Body = GZipUtil.GZipCompressByte(returnxml);
      if (tp.Body != null)
      {
        tp.Length = tp.Body.Length;
      }
      ServiceResult result = JsonConvert.DeserializeObject<ServiceResult>(HttpUtil.Post(_edi_url + "/api/mqs/send", JsonConvert.SerializeObject(tp)));
      if (result != null)
      {
        if (result.State.Equals("Done", StringComparison.OrdinalIgnoreCase))
        {
          Log.Info(string.Format("     业务表(收款数据)上传记录({0})条", ds.Tables["td_ls_sk"].Rows.Count));
          Log.Info(string.Format("     业务表(零售单体)上传记录({0})条", ds.Tables["td_ls_2"].Rows.Count));
          Log.Info(string.Format("     业务表(零售单头)上传记录({0})条", ds.Tables["td_ls_1"].Rows.Count));
          Log.Info("向服务器发送业务数据成功");
          // Resent history data is uploaded only; the local tables are not changed.
          if (resend)
          {
            return true;
          }
          // Only the staging move decides success. The three source deletions that follow are
          // logged as success or failure but do not change the return value.
          if (odbcDAL.DeleteAddTmpTable() > 0)
          {
            Log.Debug("     删除相同记录并插入业务记录成功");

            Log.Debug("     开始删除原表数据");
            string prefix = "删除原表数据结果";
            int td_ls_1_result = odbcDAL.DeleteLs1ExistsTmp();
            Log.Debug("     " + prefix + (td_ls_1_result > 0 ? "成功" : "失败"));
            int td_ls_2_result = odbcDAL.DeleteLs2ExistsTmp();
            Log.Debug("     " + prefix + (td_ls_2_result > 0 ? "成功" : "失败"));
            int td_ls_sk_result = odbcDAL.DeleteSkExistsTmp();
            Log.Debug("     " + prefix + (td_ls_sk_result > 0 ? "成功" : "失败"));
          }
          else
          {
            Log.Info("     业务数据移入C表出错");
            return false;
          }
        }
        else
        {
          Log.Error("     上传单据失败，请登录后台系统，检查POS管理终端是否被停用或超出服务购买点数！");
          return false;
        }
      }
      else
      {
        Log.Error("     上传单据失败，请检查服务器是否连通！");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Reads the date range from the datachange section of the POS ini file. A missing date returns
    /// false, while an empty result for any of the three tables returns true without sending
    /// anything.
    /// </summary>
    public bool Resend()
    {
      try
      {
        Log.Info("开始向服务器发送历史业务数据...");
        var date_begin = _pos_ini.GetValue("datachange", "unload_rq_b");
        var date_end = _pos_ini.GetValue("datachange", "unload_rq_e");
        Log.Info("     查询历史业务数据，开始时间：" + date_begin + "，结束时间：" + date_end);
        if (string.IsNullOrEmpty(date_begin) || string.IsNullOrEmpty(date_end))
        {
          Log.Info("     此时间段没有历史业务数据");
          return false;
        }
        DataSet ds = new DataSet() { DataSetName = "CYDATA" };
        DataTable dt2 = odbcDAL.GetSkcTable(date_begin, date_end);
        if (dt2 == null || dt2.Rows.Count <= 0)
        {
          Log.Info("     所选时间段没有历史业务数据");
          return true;
        }

        DataTable dt = odbcDAL.GetLs1Table(date_begin, date_end);
        if (dt == null || dt.Rows.Count <= 0)
        {
          Log.Info("     所选时间段没有历史业务数据");
          return true;
        }

        DataTable dt3 = odbcDAL.GetLs2Table(date_begin, date_end);
        if (dt3 == null || dt3.Rows.Count <= 0)
        {
          Log.Info("     所选时间段没有历史业务数据");
          return true;
        }

        // The tables are renamed to the names DoSend reads when it logs row counts.
        dt2.TableName = "td_ls_sk";
        dt.TableName = "td_ls_1";
        dt3.TableName = "td_ls_2";
        ds.Tables.Add(dt2);
        ds.Tables.Add(dt);
        ds.Tables.Add(dt3);
        return DoSend(ds, true);
      }
      catch (Exception ex)
      {
        Log.Error("     重发历史业务数据异常：" + ex.Message);
      }
      // Reached only after an exception has been logged.
      return false;
    }
  }
}
