/*
 * Exchanges point-of-sale data between the local database, reached through odbcDAL, and a remote
 * message-queue service. Outgoing packages are built the same way each time: the SQLite file at
 * _sqlite_filename is copied into the temp directory as poslite.db, and rows plus a tablelist are
 * written into that copy through commonTmpDAL. The directory is then zipped under edi, and the zip
 * bytes go into the shared _BinaryData before SetMQServiceParams and a service call. Incoming
 * packages take the reverse path: the zip is unzipped into the temp directory, each listed table
 * is loaded into its staging table, and staging is then merged into the target tables. Init goes
 * ahead only when neither the pay count nor the shopsp count is positive, and Send only when at
 * least one of them is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Model;
using System.Data;
using System.IO;
using Utility;

namespace BLL
{
  /// <summary>
  /// Each public method catches every exception, logs it and returns false. It returns true both on
  /// success and when there is nothing to do, so true does not by itself mean that data moved.
  /// </summary>
  public class WebServiceBLL : BaseBLL
  {
    /// <summary>
    /// Requests a full initial data set. It sends a package that lists every receive table with
    /// value 0, polls the service until a download address is ready, downloads and unzips that
    /// package, and imports it the same way Receive does.
    /// </summary>
    public bool Init()
    {
      try
      {
        // Any existing pay or shopsp rows count as already initialised, so the method reports
        // success without contacting the service.
        if (odbcDAL.GetPayCount() > 0 || odbcDAL.GetShopspCount() > 0) { return true; }
        Log.Info("正在接收服务器初始化数据......");
        // The loading indicator shown here is hidden again in the finally block, so it is also
        // hidden after an early return or an exception.
        Utility.LoadUtil.Show();
        Log.Debug("     拷贝临时数据库到程序目录");
        CreateTempDirectory();//创建临时解压目录
        string _dest_data_file = _TempPath + "\\poslite.db";//目标SQLite3数据库文件
        if (!File.Exists(_sqlite_filename)) { Log.Error("     中间数据库不存在"); return false; }
        File.Copy(_sqlite_filename, _dest_data_file, true);//覆盖最新的文件
        Log.Debug("     获取需交换的表名列表");
        List<Model.Ts_Project_Receive> list = odbcDAL.GetProjectReceive();
        string sql_tmp = string.Empty;
        foreach (Ts_Project_Receive model in list)
        {
          // Single quotes in the table name are doubled so that the name stays one SQL string
          // literal; for example, a'b is written as 'a''b'. The val column is 0 for every table,
          // unlike Request, which stores each table's current value.
          sql_tmp += "insert into tablelist (name,field,val) values('" + (model.table_name ?? "").Replace("'", "''") + "','nlast','0');";
        }
        // The statements are joined into one batch for a single AddTableList call. With an empty
        // receive list the batch is an empty string, and a result of zero or less stops
        // initialisation.
        if (commonTmpDAL.AddTableList(sql_tmp, _dest_data_file) <= 0)
        {
          Log.Info("     将表名与nlast最大值添加到临时数据库失败");
          return false;
        }
        //step1.创建初始化数据库压缩包文件
        Log.Debug("     创建初始化数据库压缩包文件");
        string _init_db_zip_path = Path.GetFullPath(Path.Combine(_BaseDirectory, @"edi\request_all.zip"));
        ZipHelper.ExeComp(_TempPath, _init_db_zip_path);
        if (!File.Exists(_init_db_zip_path))
        {
          Log.Info("     创建初始化数据库压缩包文件失败");
          return false;
        }
        //step2.初始化服务参数赋值
        Log.Debug("     初始化服务参数赋值");
        FileInfo info = new FileInfo(_init_db_zip_path);
        _BinaryData.Mode = "init";//初始化
        Log.Debug("     将初始化数据库压缩包文件转为二进制流");
        _BinaryData.Body = StreamUtil.WriteFileToByte(_init_db_zip_path);
        // Convert.ToInt32 throws for a zip of 2 GB or more, and the outer catch then returns
        // false.
        _BinaryData.Length = Convert.ToInt32(info.Length);

        // The parameters are applied only after Mode, Body and Length are set, and a failure here
        // stops initialisation before the service is called.
        if (!SetMQServiceParams()) { return false; }
        // The two credential fields are masked with asterisks so that they never reach the log.
        Log.Debug(string.Format("     DataBase={0}&Branch={1}&BranchID={2}&AllowKey={3}&ValidCode={4}&MAC={5}&Extension={6}&ClientName={7}&From={8}&Version={9}&DataProcess={10}&Mode={11}&Length={12}", _BinaryData.DataBase, _BinaryData.Branch, _BinaryData.BranchID, "******", "******", _BinaryData.MAC, _BinaryData.Extension, _BinaryData.ClientName, _BinaryData.From, _BinaryData.Version, _BinaryData.DataProcess, _BinaryData.Mode, _BinaryData.Length));
        string _dest_init_zip_path = Path.GetFullPath(Path.Combine(_BaseDirectory, @"edi\init.zip"));
        //调用初始化服务

        Log.Info("     开始调用初始化服务...");
        var _result = _MQDataService.Init(_BinaryData);
        // Three outcomes are possible. Done goes straight on to the download. A reply that is not
        // Done and carries no message is treated as still preparing and is polled. A reply that is
        // not Done but carries a message is an error and ends the call.
        if (_result.State != ServiceState.Done && string.IsNullOrEmpty(_result.Message))
        {
          // 400 polls three seconds apart allow 1200 seconds, which is the 20 minutes the dialog
          // mentions.
          for (int i = 1; i <= 400; i++)
          {
            Log.Info(string.Format("     等待初始化包..... {0}", i));
            System.Threading.Thread.Sleep(3000); //等待三秒再查询
            _result = _MQDataService.Init(_BinaryData);
            if (_result.State == ServiceState.Done)
            {
              break;
            }
            // When the last poll is still not Done, the dialog only informs the user; the code
            // then goes on with whatever Data the last reply holds, and the empty-address check
            // below ends the call if there is none.
            if (i == 400 && _result.State != ServiceState.Done)
            {
              new Utility.MessageBox("     初始化等待时间超过20分钟，请重新初始化。", true, false, "确定", "关闭", 5000).ShowDialog();
              break;
            }
          }
        }
        else if (_result.State != ServiceState.Done && !string.IsNullOrEmpty(_result.Message))
        {
          Log.Error("     调用初始化服务异常：" + _result.Message);
          return false;
        }
        string _download_Url = _result.Data;//data绝对路径
        Log.Debug("     初始化包下载地址：" + _download_Url);
        if (string.IsNullOrEmpty(_download_Url)) { Log.Error("     初始化包下载地址不存在，请重新注册门店后再试"); return false; }
        Log.Debug("     初始化包文件存放目录:" + _dest_init_zip_path);
        Log.Info("     正在下载初始化包文件......");
        if (!HttpUtil.DownLoad(_download_Url, _dest_init_zip_path)) { Log.Info("     初始化包下载失败"); return false; }
        Log.Info("     初始化包文件下载完成");
        Log.Debug("     开始解压初始化包文件：" + _dest_init_zip_path + "到目录：" + _TempPath);
        // Unzipping into the temp directory places the downloaded tables next to the poslite.db
        // copy made earlier, and the loop below reads every file in that directory.
        if (!ZipHelper.ExeAllDeComp(_dest_init_zip_path, _TempPath)) { Log.Debug("     初始化包解压失败"); return false; }
        Log.Info("     开始连接数据库传输中间数据库......");
        List<Ts_Project_Receive> listReceive = odbcDAL.GetProjectReceive();
        // Every file in the temp directory is tried for every receive table. A file that lacks the
        // table throws; the error is logged and that file is skipped. Any rows found are added to
        // the table's im_from staging table.
        foreach (Ts_Project_Receive model in listReceive)
        {
          DirectoryInfo dirInfo = new DirectoryInfo(_TempPath);
          foreach (FileInfo fileInfo in dirInfo.GetFiles("*"))
          {
            DataTable table = null;
            try { table = commonTmpDAL.GetDataTable(model.table_name, fileInfo.FullName); }
            catch (Exception ex)
            {
              Log.Error("     " + ex.Message);
            }
            if (table != null && table.Rows.Count > 0)
              odbcDAL.AddRange(model.im_from, table, true, true);
          }
        }
        //表转表
        Log.Info("     开始执行从临时表导入正式表......");
        // All staging loads finish before any merge begins, so each InsertOrUpdate sees the rows
        // from every file. Each merge goes from im_from into table_name, limited by im_filter.
        foreach (Ts_Project_Receive model in listReceive)
        {
          odbcDAL.InsertOrUpdate(model.table_name, model.im_from, model.im_filter);
        }
        Log.Info("接收服务器初始化数据成功");

        // The command entry is cleared only after every merge has run, so a failed or interrupted
        // initialisation leaves it set.
        _pos_ini.SetValue("datachange", "command", "");//重置未初始化，以此判断初始化是否成功
        Utility.LoadUtil.Hide();

        return true;
      }
      catch (Exception ex)
      {
        Log.Info("     初始化出错：" + ex.Message);
        return false;
      }
      finally
      {
        Utility.LoadUtil.Hide();
      }
    }

    /// <summary>
    /// Asks the service for one waiting package. An update package is imported into the local
    /// tables, and the service is then asked to remove it.
    /// </summary>
    public bool Receive()
    {
      try
      {
        Log.Info("开始接收服务器的基本数据......");
        //step1.初始化参数，并设置参数
        _BinaryData.Id = "get";
        _BinaryData.Mode = "query";
        // Id and Mode are set before the parameters are applied, because the service reads all of
        // them from the shared _BinaryData.
        SetMQServiceParams();
        MQDataService.BinaryData result = _MQDataService.Get(_BinaryData);
        // A null reply means that no package is waiting, which counts as success.
        if (result == null)
        {
          Log.Info("     没有数据包下载");
          return true;
        }
        Log.Debug("     数据包下载成功, MessageId：" + result.MessageId + ", Mode：" + result.Mode + ", Lenth：" + result.Length);

        #region 处理基本信息
        // Only the update mode is processed. Any other mode is logged above, left on the server
        // and still reported as success.
        if (result.Mode.ToLower() == "update")
        {
          Log.Info("     开始处理已经接收的数据包");
          string _dest_path = Path.GetFullPath(Path.Combine(_BaseDirectory, @"edi\receive.zip"));
          // A leftover receive.zip is deleted first. If the delete fails, the error is logged and
          // the write below overwrites the file.
          if (File.Exists(_dest_path)) { Log.Debug("     移除文件：" + _dest_path); try { File.Delete(_dest_path); } catch (Exception ex) { Log.Error(ex); } }
          //step1.数据包转换为文件到edi目录中
          Log.Debug("     开始数据包转换为文件" + _dest_path);
          // A write failure stops here, so no stale or missing file is imported and the package
          // stays on the server.
          try { StreamUtil.WriteByteToFile(result.Body, _dest_path); } catch (Exception ex) { Log.Error(ex); return false; }
          //step2.解压文件到临时Temp目录
          Log.Debug("     将源文件：" + _dest_path + "解压到：" + _TempPath);
          // Unzipping places the package tables in the temp directory, where the loop below looks
          // for them.
          ZipHelper.ExeAllDeComp(_dest_path, _TempPath);
          Log.Info("     开始产生数据列表记录");
          List<Ts_Project_Receive> listReceive = odbcDAL.GetProjectReceive();
          foreach (Ts_Project_Receive model in listReceive)
          {
            DirectoryInfo dirInfo = new DirectoryInfo(_TempPath);
            foreach (FileInfo fileInfo in dirInfo.GetFiles("*"))
            {
              // A file that lacks the table throws; the error is logged and the file skipped, as
              // in Init.
              DataTable table = null;
              try { table = commonTmpDAL.GetDataTable(model.table_name, fileInfo.FullName); }
              catch (Exception ex)
              {
                Log.Error("     " + ex.Message);
              }
              if (table != null && table.Rows.Count > 0)
                odbcDAL.AddRange(model.im_from, table, true, true);
            }
          }
          //step3.执行从临时表到正式表的更新与追加
          Log.Info("     正在执行从临时表导入正式表......");
          // Staging loads for all tables complete before merging starts, which is the same order
          // Init uses.
          foreach (Ts_Project_Receive model in listReceive)
          {
            odbcDAL.InsertOrUpdate(model.table_name, model.im_from, model.im_filter);
          }
          //step4.重置临时目录
          CreateTempDirectory();
          //step5.移除服务器端的压缩包
          Log.Info("     开始移除数据包MessageId：" + result.MessageId);
          // MessageId on the shared _BinaryData names the package to remove, and the parameters
          // are applied again so that Remove sees it.
          _BinaryData.MessageId = result.MessageId;
          SetMQServiceParams();
          // The default result is used when the first Remove throws, so the retries below still
          // run.
          MQDataService.BaseResult _result = new MQDataService.BaseResult();
          try
          {
            _result = _MQDataService.Remove(_BinaryData);
          }
          catch (Exception ex)
          {
            Log.Info("     移除数据包失败MessageId：" + result.MessageId);
            Log.Error(ex);
          }
          if (_result.State == ServiceState.Done) { Log.Info("     移除数据包成功"); }
          else
          {
            // Remove is called three more times, one second apart. Failures are only logged, and
            // the method still returns true.
            for (int i = 0; i < 3; i++)
            {
              System.Threading.Thread.Sleep(1000);
              try { _result = _MQDataService.Remove(_BinaryData); }
              catch (Exception ex)
              {
                Log.Info("     第" + (i + 2) + "次移除数据包失败MessageId：" + result.MessageId);
                Log.Error(ex);
              }
            }
          }
        }
        #endregion

        Log.Info("接收服务器的基本数据结束");
        return true;
      }
      catch (Exception ex)
      {
        Log.Info("     接收服务器基本数据出错：" + ex.Message);
        return false;
      }
    }
    /// <summary>
    /// Sends a query package listing every receive table together with the value GetNlast returns
    /// for it. The reply data is not read here; the package only makes the request.
    /// </summary>
    public bool Request()
    {
      try
      {
        Log.Info("开始向服务器发送基本数据请求......");
        //C端更新更新到B端Temp当次会话已经发生变化的基本表记录,向B端发送更新基本信息请求,本质上就是更新包不等待下一次会话发送而直接接收下来，
        //因为基本数据都是B端到C端每次按收门店基本信息据就行了,B端若C端请求的数据发生了变化，自然会把最新数据传送给服务器
        //step1.创建发送缓存数据包
        #region
        CreateTempDirectory();
        string _dest_data_file = _TempPath + "\\poslite.db";//目标SQLite3数据库文件
        if (!File.Exists(_sqlite_filename)) { Log.Error("     中间数据库不存在"); return false; }
        File.Copy(_sqlite_filename, _dest_data_file, true);//覆盖最新的文件
        Log.Info("     开始连接传输数据库");
        List<Model.Ts_Project_Receive> list = odbcDAL.GetProjectReceive();
        // A null list ends the request. An empty list still sends a package with an empty
        // tablelist.
        if (list == null)
        {
          return false;
        }
        StringBuilder sql_tmp = new StringBuilder();
        foreach (Ts_Project_Receive model in list)
        {
          string nlast = odbcDAL.GetNlast(model.table_name);
          // Both the name and the value have their single quotes doubled. A null value is written
          // as an empty string.
          sql_tmp.Append("insert into tablelist (name,field,val) values('" + (model.table_name ?? "").Replace("'", "''") + "','nlast','" + (nlast ?? "").Replace("'", "''") + "');");
        }
        commonTmpDAL.AddTableList(sql_tmp.ToString(), _dest_data_file);
        //step1.创建初始化数据库压缩包文件
        string _dest_path = Path.GetFullPath(Path.Combine(_BaseDirectory, @"edi\request.zip"));
        Log.Info("     开始进行数据文件压缩");
        ZipHelper.ExeComp(_TempPath, _dest_path);
        if (!File.Exists(_dest_path))
        {
          Log.Error("     无法找到压缩文件：" + _dest_path);
          return false;
        }
        FileInfo info = new FileInfo(_dest_path);

        //step2.设置发送参数
        _BinaryData.Id = "send";
        _BinaryData.Mode = "query";

        Log.Debug("     开始进行数据文件转换");
        _BinaryData.Body = StreamUtil.WriteFileToByte(_dest_path);
        _BinaryData.Length = Convert.ToInt32(info.Length);
        SetMQServiceParams();
        Log.Info("     开始发生请求文件包发送到服务器(query)");
        MQDataService.BaseResult result;
        try { result = _MQDataService.Send(_BinaryData); }
        catch (Exception ex) { Log.Error(ex); return false; }
        // A reply other than Done is only logged at debug level, and the method still returns
        // true.
        if (result.State == ServiceState.Done) { Log.Info("向服务器发送基本数据请求成功"); }
        else { Log.Debug("     Message：" + result.Message + " State：" + result.State); }
        #endregion
        return true;
      }
      catch (Exception ex)
      {
        Log.Error("     发送基本数据请求出错：" + ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Re-uploads the sk, ls_1 and ls_2 business tables for the date range stored in the datachange
    /// section of the ini file, as one update package.
    /// </summary>
    public bool Resend()
    {
      try
      {
        Log.Info("开始向服务器发送历史业务数据......");
        CreateTempDirectory();//创建SQLite3临时解压目录
        string _dest_data_file = _TempPath + "\\poslite.db";//目标SQLite3数据库文件
        if (!File.Exists(_sqlite_filename)) { Log.Error("     中间数据库不存在"); return false; }
        File.Copy(_sqlite_filename, _dest_data_file, true);//覆盖最新的文件

        string unload_rq_b = _pos_ini.GetValue("datachange", "unload_rq_b");
        string unload_rq_e = _pos_ini.GetValue("datachange", "unload_rq_e");
        Log.Info("     开始时间：" + unload_rq_b + " 结束时间：" + unload_rq_e);
        // The tables are read in the order sk, ls_1, ls_2. An empty or null result for any of them
        // ends the method with true before anything is sent, even when the earlier tables had
        // rows.
        DataTable sktable = odbcDAL.GetSkcTable(unload_rq_b, unload_rq_e);
        if (sktable == null || sktable.Rows.Count <= 0)
        {
          Log.Info("     所选时间段没有数据上传");
          return true;
        }
        // These counts are used only for the log lines after a successful send.
        int skcount = commonTmpDAL.AddRange("td_ls_sk", sktable, _dest_data_file);
        DataTable ls1Table = odbcDAL.GetLs1Table(unload_rq_b, unload_rq_e);
        if (ls1Table == null || ls1Table.Rows.Count <= 0)
        {
          Log.Info("     所选时间段没有数据上传");
          return true;
        }
        int ls1Count = commonTmpDAL.AddRange("td_ls_1", ls1Table, _dest_data_file);
        DataTable ls2Table = odbcDAL.GetLs2Table(unload_rq_b, unload_rq_e);
        if (ls2Table == null || ls2Table.Rows.Count <= 0)
        {
          Log.Info("     所选时间段没有数据上传");
          return true;
        }
        int ls2Count = commonTmpDAL.AddRange("td_ls_2", ls2Table, _dest_data_file);

        //step1.创建初始化数据库压缩包文件
        string _dest_path = Path.GetFullPath(Path.Combine(_BaseDirectory, @"edi\send_old.zip"));
        ZipHelper.ExeComp(_TempPath, _dest_path);
        if (!File.Exists(_dest_path))
        {
          Log.Info("     压缩包文件不存在无法重传数据");
          return false;
        }
        FileInfo info = new FileInfo(_dest_path);
        //step2.初始化服务参数赋值
        _BinaryData.Id = "send";
        // This package uses update mode, as Send does, rather than the query mode that Request
        // uses.
        _BinaryData.Mode = "update";//更新/覆盖
        _BinaryData.Body = StreamUtil.WriteFileToByte(_dest_path);
        _BinaryData.Length = Convert.ToInt32(info.Length);
        SetMQServiceParams();

        MQDataService.BaseResult result = _MQDataService.Send(_BinaryData);
        if (result.State == ServiceState.Done)
        {
          Log.Info(string.Format("     收款表重传({0})条数据", skcount));
          Log.Info(string.Format("     零售表体重传({0})条数据", ls2Count));
          Log.Info(string.Format("     零售表头重传({0})条数据", ls1Count));

          Log.Info("向服务器发送历史业务数据成功");
        }
        else
        {
          Log.Info("     Message：" + result.Message + " State：" + result.State);
          Log.Info("向服务器发送历史业务数据失败");
          // A rejected package returns false, unlike Request, which returns true in that case.
          return false;
        }
        return true;
      }
      catch (Exception ex)
      {
        Log.Info("     数据重传出错：" + ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Uploads completed sales in batches. Each batch fills the temp tables, checks header totals
    /// against detail and payment totals, packages the tables into a fresh poslite.db copy, sends
    /// it, and after a Done reply calls the odbcDAL methods that delete and move the temp rows.
    /// </summary>
    public bool Send()
    {
      try
      {
        if (odbcDAL.GetShopspCount() <= 0 && odbcDAL.GetPayCount() <= 0) { return true; }

        Log.Info("开始向服务器发送业务数据......");
        #region
        //step1.数据分组，FileRequest中将所有业已完成支付的三张零售业务表生成RequestKey=Guid的压缩包ZIP
        CreateTempDirectory();//创建临时解压目录
        string _dest_data_file = _TempPath + "\\poslite.db";//目标SQLite3数据库文件
        if (!File.Exists(_sqlite_filename)) { Log.Error("     中间数据库不存在"); return false; }
        File.Copy(_sqlite_filename, _dest_data_file, true);//覆盖最新的文件

        int eSeconds;
        // A missing or non-numeric UploadDelay leaves eSeconds at 0, so the cut-off time is the
        // current time.
        int.TryParse(System.Configuration.ConfigurationManager.AppSettings["UploadDelay"], out eSeconds);
        //获取倒数时间区间的时间,如30秒时2013-08-08 12:12:30,
        DateTime lastDate = DateTime.Now;//取出当前时间
        // For example, with UploadDelay 30 and a current time of 12:12:30, sales up to 12:12:00
        // qualify.
        lastDate = lastDate.AddSeconds(-eSeconds);//计算提前秒 2013-08-08 12:12:30  
        string endtime = lastDate.ToString("yyyy-MM-dd HH:mm:ss");
        // The same cut-off string is passed to GetLs1Count here and to AddLs1Tmp in every batch.
        int count_t = odbcDAL.GetLs1Count(endtime);
        if (count_t <= 0)
        {
          Log.Info("     没有业务数据上传");
          return true;
        }
        string LimitCount = System.Configuration.ConfigurationManager.AppSettings["UploadLimit"];//上传记录子段设置

        if (string.IsNullOrEmpty(LimitCount))
        {
          // UploadLimit defaults to 500 when it is missing or empty.
          LimitCount = "500";
        }

        int count;
        int.TryParse(LimitCount, out count);

        // This is ceiling division. For example, 1200 qualifying headers with a limit of 500 give
        // (1200 + 499) / 500 = 3 batches.
        int times = (count_t + count - 1) / count;

        for (int batch = 0; batch < times; batch++)
        {
          // The batch number is logged only when the headers need more than one batch.
          if (count_t > count)
          {
            Log.Info(String.Format("     单据记录数超过最大上传条数，开始第{0}次上传", batch + 1));
          }


          // A result of -2 from DeleteDataTmp is treated as failure, so rows from the previous
          // batch are not sent again.
          if (odbcDAL.DeleteDataTmp() == -2) { Log.Info("     清空上传数据的临时表出错"); return false; }//把上一次的临时表清空
          // At most count headers up to the cut-off time are copied. Each of the three temp tables
          // must receive at least one row, or the upload stops before anything is packaged.
          int ls1count = odbcDAL.AddLs1Tmp(endtime, count);
          if (ls1count <= 0) { Log.Info("     插入数据到td_ls_1_tmp出错"); return false; }//插入临时表
          Log.Debug(String.Format("     td_ls_1_tmp记录条数({0})", ls1count));

          int skcount = odbcDAL.AddSkTmp();
          if (skcount <= 0) { Log.Info("     插入数据到td_ls_sk_tmp出错"); return false; }//插入临时表
          Log.Debug(String.Format("     td_ls_sk_tmp记录条数({0})", skcount));

          int ls2count = odbcDAL.AddLs2Tmp();
          if (ls2count <= 0) { Log.Info("     插入数据到td_ls_2_tmp出错"); return false; }//插入临时表
          Log.Debug(String.Format("     td_ls_2_tmp记录条数({0})", ls2count));

          decimal ls1Spje = 0;//表头商品总金额
          decimal skye = 0;//表头付款总金额
          decimal ls2Spje = 0;//表体商品总金额
          decimal sk_je = 0;
          DataTable ls1TmpTotal = odbcDAL.GetLs1TmpTotal();
          if (ls1TmpTotal != null && ls1TmpTotal.Rows.Count > 0)
          {
            ls1Spje = Convert.ToDecimal(ls1TmpTotal.Rows[0][0]);
            skye = Convert.ToDecimal(ls1TmpTotal.Rows[0][1]);
          }
          DataTable ls2TmpTotal = odbcDAL.GetLs2TmpTotal();
          if (ls2TmpTotal != null && ls2TmpTotal.Rows.Count > 0)
          {
            ls2Spje = Convert.ToDecimal(ls2TmpTotal.Rows[0][0]);
          }
          //对比销售金额，如果金额不一致就直接退出不生成同步文件
          if (Math.Round(ls1Spje, 7) != Math.Round(ls2Spje, 7))
          {
            Log.Info("     临时明细表总金额:" + ls2Spje + "不等于表头商品总金额:" + ls1Spje);
            return false;
          }

          //对比付款金额，如果金额不一致就直接退出不生成同步文件
          DataTable skTmpTotal = odbcDAL.GetSkTmpTotal();
          if (skTmpTotal != null && skTmpTotal.Rows.Count > 0)
          {
            sk_je = Convert.ToDecimal(skTmpTotal.Rows[0][0]);
          }
          if (Math.Round(skye, 7) != Math.Round(sk_je, 7))
          {
            Log.Info("     临时收款表金额汇总: " + sk_je + "不等于表头应收金额:" + skye);
            return false;
          }
          Log.Debug("     临时表传输数据记录验证完成");


          // The temp database is overwritten with a fresh copy for each batch, so rows written by
          // an earlier batch are not packaged again.
          File.Copy(_sqlite_filename, _dest_data_file, true);//覆盖最新的文件


          #region
          //获取要传送的数据表
          List<Model.Ts_Project_Send> ltProjectSend = odbcDAL.GetProjectSend();
          //保存到临时表中的SQLite数据库中
          foreach (Model.Ts_Project_Send model in ltProjectSend)
          {
            // Send tables are listed by name only; the field and val columns that the receive
            // paths fill are left out.
            string sql_tmp = "insert into tablelist (name) values('" + (model.table_name ?? "").Replace("'", "''") + "')";
            if (commonTmpDAL.AddTableList(sql_tmp, _dest_data_file) <= 0)
            {
              Log.Debug("     " + model.table_name + "插入nlast值失败");
              return false;
            }
            //获取需要的数据
            DataTable dt_source = odbcDAL.GetTmpDataTable(model.table_name);
            // An empty temp table for any send table ends the whole upload with false.
            if (dt_source == null || dt_source.Rows.Count <= 0) { Log.Info("     中间表" + model.table_name + "插入数据条数为空"); return false; }
            int rows = commonTmpDAL.AddRange(model.table_name, dt_source, _dest_data_file);
            if (rows <= 0) { Log.Debug("     " + model.table_name + "表数据插入SQLite数据库失败"); return false; }
          }
          #endregion

          //压缩上传包
          string _dest_path = Path.GetFullPath(Path.Combine(_BaseDirectory, @"edi\send.zip"));

          // The zip waits until SQLite's rollback journal is gone, so the package does not capture
          // the database in the middle of a write. The wait has no time limit.
          if (File.Exists(_TempPath + "\\poslite.db-journal"))
          {
            while (true)
            {
              if (!File.Exists(_TempPath + "\\poslite.db-journal"))
              {
                break;
              }
              else
              {
                Log.Info("     正在等待临时数据库处理完成");
                System.Threading.Thread.Sleep(1000);
              }
            }
          }

          Log.Debug("     正在压缩数据文件");
          ZipHelper.ExeComp(_TempPath, _dest_path);
          if (!File.Exists(_dest_path))
          {
            Log.Info("     文件：" + _dest_path + "不存在");
            return false;
          }

          FileInfo info = new FileInfo(_dest_path);

          _BinaryData.Id = "send";
          _BinaryData.Mode = "update";
          Log.Debug("     开始进行数据文件转换");
          _BinaryData.Body = StreamUtil.WriteFileToByte(_dest_path);
          // As in Init, a zip of 2 GB or more makes Convert.ToInt32 throw, and the outer catch
          // returns false.
          _BinaryData.Length = Convert.ToInt32(info.Length);
          SetMQServiceParams();
          MQDataService.BaseResult result = _MQDataService.Send(_BinaryData);
          if (result.State == ServiceState.Done)
          {
            Log.Info(string.Format("     业务表(收款数据)上传记录({0})条", skcount));
            Log.Info(string.Format("     业务表(零售单体)上传记录({0})条", ls2count));
            Log.Info(string.Format("     业务表(零售单头)上传记录({0})条", ls1count));
            Log.Info("向服务器发送业务数据成功");
            // The follow-up deletes run only when DeleteAddTmpTable reports rows. Their results
            // are only logged, and continue starts the next batch, which clears the temp tables
            // and fills them again.
            if (odbcDAL.DeleteAddTmpTable() > 0)
            {
              Log.Debug("     删除相同记录并插入业务记录成功");
              Log.Debug("     开始删除原表数据");
              string prefix = "删除原表数据结果";
              int ls1result = odbcDAL.DeleteLs1ExistsTmp();
              Log.Debug("     " + prefix + (ls1result > 0 ? "成功" : "失败"));
              int ls2result = odbcDAL.DeleteLs2ExistsTmp();
              Log.Debug("     " + prefix + (ls2result > 0 ? "成功" : "失败"));
              int skresult = odbcDAL.DeleteSkExistsTmp();
              Log.Debug("     " + prefix + (skresult > 0 ? "成功" : "失败"));
              continue;
            }
            else { Log.Info("     业务数据移入C表出错"); return false; }

          }
          else
          {
            // A rejected batch stops the upload; its headers stay for the next run.
            Log.Info("     上传单据失败，请登录后台系统，检查POS管理终端是否被停用或超出服务购买点数！");
            return false;
          }


        }

        // True is returned only after every batch has been sent and processed without an early
        // return.
        return true;
        #endregion
      }
      catch (Exception ex)
      {
        Log.Error("     上传业务数据出错：" + ex.Message);
        return false;
      }
    }
  }
}
