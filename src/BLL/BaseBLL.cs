/*
 * Supplies subclasses with shared configuration. The constructor resolves the SQLite data file,
 * the pos.ini and EDI.ini readers and the temp folder from the application base directory. The
 * properties read store, user and endpoint settings from the local database through OdbcDAL each
 * time they are accessed. SetMQServiceParams combines those settings into the MQDataService client
 * and the BinaryData header that subclasses send, so it must return true before either is used.
 * CreateTempDirectory gives each run an empty working folder.
 */
using System;
using System.Linq;

namespace BLL
{
    public class BaseBLL
    {
        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger("SYSLOG");
        protected static string _BaseDirectory;
        protected static string _ticket_key = "TICKET_KEY_PLACEHOLDER";
        protected static Utility.IniFiles _edi_ini;
        protected static Utility.IniFiles _pos_ini;
        protected DAL.OdbcDAL odbcDAL = new DAL.OdbcDAL();
        protected DAL.SQLiteDAL commonTmpDAL = new DAL.SQLiteDAL();
        protected static string _TempPath;
        protected static string _sqlite_filename;
        protected MQDataService.MQDataService _MQDataService;
        protected MQDataService.BinaryData _BinaryData;

        public BaseBLL()
        {
            _BinaryData = new MQDataService.BinaryData();
            // These fields are static, so every construction reassigns values shared by all
            // subclasses. GetFullPath resolves the relative "..\..\" parts against the base
            // directory.
            _BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            _sqlite_filename = System.IO.Path.GetFullPath(System.IO.Path.Combine(_BaseDirectory, @"..\..\data\poslite.db"));
            _pos_ini = new Utility.IniFiles(System.IO.Path.GetFullPath(System.IO.Path.Combine(_BaseDirectory, @"..\..\pos.ini")));
            _edi_ini = new Utility.IniFiles(System.IO.Path.GetFullPath(System.IO.Path.Combine(_BaseDirectory, @"EDI.ini")));
            _TempPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(_BaseDirectory, @"edi\temp"));
        }

        #region 公用参数
        protected string _id_masteruser
        {
            get { return odbcDAL.GetLocal("id_masteruser"); }
        }

        protected string _id_shop
        {
            get { return odbcDAL.GetLocal("id_shop"); }
        }

        protected string _id_user
        {
            get { return odbcDAL.GetLocal("id_masteruser"); }
        }

        protected string _id_cyuser
        {
            get { return odbcDAL.GetLocal("id_cyuser"); }
        }

        protected string _ticket
        {
            get
            {
                // The stored value is passed through Test_withkey with _ticket_key. If that call
                // throws, the empty catch keeps the stored value, so callers may receive it
                // unconverted.
                string ticket = this.odbcDAL.GetLocal("ticket");
                try
                {
                    ticket = Utility.PublicMethod.Test_withkey(ticket, _ticket_key);
                }
                catch
                {

                }
                return ticket;
            }
        }

        /// <summary>
        /// 数据交换地址
        /// </summary>
        protected string _edi_url
        {
            get
            {
                string edi_url = this.odbcDAL.GetTerrace("ediserviceadress");
                if (string.IsNullOrEmpty(edi_url))
                {
                    edi_url = this.odbcDAL.GetLocal("posediadress");
                }
                if (string.IsNullOrEmpty(edi_url))
                {
                    Log.Info("     数据交换地址不存在");
                }
                if (!string.IsNullOrEmpty(edi_url) && !edi_url.Contains("http://") && !edi_url.Contains("https://"))
                {
                    edi_url = "http://" + edi_url;
                }
                return edi_url;
            }
        }

        protected string _busin_url
        {
            get {
                // Uses the same two-level lookup as _edi_url, but both keys are "appserviceadress"
                // and no scheme is added.
                string busin_url = this.odbcDAL.GetTerrace("appserviceadress");
                if (string.IsNullOrEmpty(busin_url))
                {
                    busin_url = this.odbcDAL.GetLocal("appserviceadress");
                }
                return busin_url;
            }
        }

        protected string _id_lszd
        {
            get { return odbcDAL.GetLocal("id_lszd"); }
        }

        protected string _mac
        {
            get {
                // The stored macaddress takes precedence, and the address read from the machine is
                // the fallback when it is empty.
                string mac = this.odbcDAL.GetLocal("macaddress");
                if (string.IsNullOrEmpty(mac))
                {
                    mac =  Utility.SystemInfoUtil.GetMacLocal();
                }
                return mac;
            }
        }
        protected string _username
        {
            get { return odbcDAL.GetLocal("username"); }
        }
        #endregion

        #region MQ服务参数
        /// <summary>
        /// 初始化MQDataService
        /// </summary>
        /// <returns></returns>
        protected bool SetMQServiceParams()
        {
            // Returns false without creating _MQDataService when no exchange address is configured
            // or when any step throws; the exception text is logged.
            try
            {
                // Each read of _edi_url reruns both database lookups, so this method queries the
                // database several times.
                if(string.IsNullOrEmpty(_edi_url))
                {
                    Log.Error("     数据交换地址不存在");
                    return false;
                }
                string edi_url = _edi_url;
                if (!_edi_url.Contains("http://") && !_edi_url.Contains("https://"))
                {
                     edi_url = "http://" + _edi_url;
                }
                string mqdataservice_url = edi_url + "/MQDataService.asmx";
                _MQDataService = new MQDataService.MQDataService(mqdataservice_url);
                // _BinaryData was created in the constructor, and each call overwrites its header.
                // Branch, BranchID and AllowKey all take the shop id, and ValidCode and From both
                // take the id_lszd value.
                _BinaryData.DataBase = _id_cyuser;
                _BinaryData.Branch = _id_shop;
                _BinaryData.BranchID = _id_shop;
                _BinaryData.AllowKey = _id_shop;
                _BinaryData.ValidCode = _id_lszd;
                _BinaryData.MAC = _mac;
                _BinaryData.Extension = "zip";
                _BinaryData.ClientName = Utility.SystemInfoUtil.GetMachineName();
                _BinaryData.From = _id_lszd;
                _BinaryData.Version = "V4.10";
                _BinaryData.DataProcess = "sqlite";
                Log.Debug(mqdataservice_url + "?DataBase=" + _id_cyuser + "&Branch=" + _id_shop + "&ValidCode=" + _id_lszd + "&MAC=" + _mac + "&ClientName=" + Utility.SystemInfoUtil.GetMachineName());
                return true;
            }
            catch (Exception e)
            {
                Log.Error("     " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// 创建临时目录
        /// </summary>
        protected void CreateTempDirectory()
        {
            try
            {
                // Deleting recursively first means files left by an earlier run never mix with new
                // ones.
                if (System.IO.Directory.Exists(_TempPath))
                {
                    System.IO.Directory.Delete(_TempPath, true);
                }
            }
            finally
            {
                // The finally block runs even when the delete throws. The folder is then created
                // only if it no longer exists, and the exception still propagates afterwards.
                if (!System.IO.Directory.Exists(_TempPath))
                {
                    System.IO.Directory.CreateDirectory(_TempPath);
                }
            }
        }
        #endregion      
    }
}
