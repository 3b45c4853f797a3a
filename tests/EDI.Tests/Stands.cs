using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using Utility;
using Xunit;

namespace EDI.Tests
{
    [CollectionDefinition("stand-ins", DisableParallelization = true)]
    public class StandsCollection { }

    /// <summary>
    /// The stand-ins started by stubs/start.sh, the run layout of the program under test (BaseBLL's
    /// folder D is this test's output folder), and a reset of both databases before each test.
    /// </summary>
    public static class Stands
    {
        public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string PosDirectory = Path.GetFullPath(Path.Combine(BaseDirectory, "../.."));
        public static readonly string Root = FindRoot();
        public static readonly IniFiles PosIni = new IniFiles(Path.Combine(PosDirectory, "pos.ini"));
        public static readonly IniFiles EdiIni = new IniFiles(Path.Combine(BaseDirectory, "EDI.ini"));
        private static readonly OdbcHelper store = new OdbcHelper();
        private static readonly SQLiteHelper headOffice = new SQLiteHelper();

        /// <summary>The program's classes, in a domain whose folder D ends with a separator as EDI.exe's does (xunit's leaves it off).</summary>
        public static readonly Edi Program = (Edi)AppDomain.CreateDomain("EDI", null, new AppDomainSetup
        {
            ApplicationBase = BaseDirectory.TrimEnd('/') + "/",
            ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
        }).CreateInstanceAndUnwrap(typeof(Edi).Assembly.FullName, typeof(Edi).FullName);

        private static string FindRoot()
        {
            string dir = PosDirectory;
            while (!File.Exists(Path.Combine(dir, "EDI.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }

        /// <summary>Fresh store and head-office data, an empty pos.ini, and the given transport (EDI.ini model).</summary>
        public static void Reset(string model = "")
        {
            store.ExecuteNonQuery("drop schema public cascade; create schema public;"
                + File.ReadAllText(Path.Combine(Root, "src/DAL/Schema.sql")) + File.ReadAllText(Path.Combine(Root, "stubs/store.sql")));
            HeadOfficeRun(File.ReadAllText(Path.Combine(Root, "stubs/HeadOffice/seed.sql")));
            File.WriteAllText(PosIni.FileName, "");
            EdiIni.SetValue("ediset", "model", model);
            EdiIni.SetValue("ediset", "interval", "1");
            foreach (string folder in new[] { "advertpic", "sppic" })
            {
                if (Directory.Exists(Path.Combine(PosDirectory, folder)))
                {
                    Directory.Delete(Path.Combine(PosDirectory, folder), true);
                }
            }
            foreach (Process process in Process.GetProcessesByName("vellera"))
            {
                process.Kill();
            }
            for (int i = 0; i < 50 && Process.GetProcessesByName("vellera").Length > 0; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Starts EDI.exe as the POS does, hands it a command through pos.ini, waits until the program has cleared
        /// it (or until done), then closes the program with autoclose=1.
        /// </summary>
        public static void Run(string command, string key = "command", Func<bool> done = null)
        {
            done = done ?? (() => PosIni.GetValue("datachange", key) == "");
            PosIni.SetValue("datachange", key, command);
            PosIni.SetValue("EDI", "autoclose", "");
            ProcessStartInfo start = new ProcessStartInfo("mono", "EDI.exe") { WorkingDirectory = BaseDirectory, UseShellExecute = false };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process edi = Process.Start(start))
            {
                DateTime until = DateTime.Now.AddMinutes(1);
                while (!done() && DateTime.Now < until)
                {
                    System.Threading.Thread.Sleep(200);
                }
                bool finished = done();
                // Written again until the program ends: a background job writing pos.ini at the same moment can
                // write back the file it read before autoclose was set.
                bool ended = false;
                for (int i = 0; i < 10 && !ended; i++)
                {
                    PosIni.SetValue("EDI", "autoclose", "1");
                    ended = edi.WaitForExit(3000 + 500 * i);
                }
                if (!ended)
                {
                    edi.Kill();
                }
                Assert.True(finished, command + " did not finish");
                Assert.True(ended, "EDI.exe did not end on autoclose=1");
            }
        }

        public static int Store(string sql) => store.ExecuteNonQuery(sql);
        public static string StoreValue(string sql) => Convert.ToString(store.ExecuteScalar(sql));
        public static int HeadOfficeRun(string sql) => headOffice.ExecuteNonQuery(sql, Path.Combine(Root, "run/headoffice.db"));
        public static DataTable HeadOffice(string sql) => headOffice.ExecuteDataTable(sql, Path.Combine(Root, "run/headoffice.db"));

        /// <summary>Three bills: two closed an hour ago (B1 a member's, paid by stored-value card), one just now.</summary>
        public const string Sales = @"
insert into td_ls_1 values ('B1', 'LS001', 'SHOP01', 'HY01', localtimestamp - interval '1 hour', 10, 10, 10),
  ('B2', 'LS002', 'SHOP01', '', localtimestamp - interval '50 minutes', 5.5, 5.5, 5.5), ('B3', 'LS003', 'SHOP01', '', localtimestamp, 2, 2, 2);
insert into td_ls_2 values ('B1-1', 'B1', 'SP01', 5, 10), ('B2-1', 'B2', 'SP02', 1, 5.5), ('B3-1', 'B3', 'SP01', 1, 2);
insert into td_ls_sk values ('B1-P', 'B1', 'P03', 10), ('B2-P', 'B2', 'P01', 5.5), ('B3-P', 'B3', 'P01', 2);";
    }

    /// <summary>
    /// The program's start (log, then OdbcDAL.Delete as EDI.exe's Main does), the first download (Web API), and the
    /// background jobs that MainBLL.CommandThread starts. (Mono loses a secondary domain's settings once a SOAP client
    /// is made there, so the commands run in EDI.exe itself: Stands.Run.)
    /// </summary>
    public class Edi : MarshalByRefObject
    {
        public Edi()
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            new DAL.OdbcDAL().Delete();
        }

        public bool Init() => new BLL.WebAPIBLL().Init();
        public void DownloadAdvert() => new BLL.AdvertBLL().DownloadAdvert();
        public void DownloadPicture() => new BLL.PictureBLL().DownloadPicture();
        public void QueryLsddCountNew() => new BLL.OrderBLL().QueryLsddCountNew();
        public void GetUnReadNotifyCountNew() => new BLL.NotifyBLL().GetUnReadNotifyCountNew();
        public void SendMemberMessages() => new BLL.MessageBLL().SendMemberMessages();
    }
}
