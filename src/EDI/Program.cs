/*
 * Runs the data-exchange loop until pos.ini asks it to stop. It first configures log4net and calls
 * OdbcDAL.Delete once. It then re-reads pos.ini every three seconds, passes its datachange command
 * and unload_command values to MainBLL.Command, and starts MainBLL.CommandThread at most once a
 * minute.
 */
using System;
using System.IO;
using System.Threading;
using BLL;
using DAL;
using Utility;

namespace EDI
{
    /// <summary>
    /// 数据交换程序：按 pos.ini 的命令执行数据交换，并每分钟启动后台业务
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            log4net.Config.XmlConfigurator.Configure(new FileInfo(Path.Combine(baseDirectory, "log4net.config")));
            log4net.LogManager.GetLogger("SYSLOG").Info("数据交换程序启动");
            new OdbcDAL().Delete();
            MainBLL mainBLL = new MainBLL();
            IniFiles posIni = new IniFiles(Path.GetFullPath(Path.Combine(baseDirectory, @"..\..\pos.ini")));
            // MinValue makes the first pass start CommandThread at once.
            DateTime lastThread = DateTime.MinValue;
            // The file is re-read on each pass, so setting [EDI] autoclose=1 from outside ends the
            // loop within about three seconds plus the running commands' time.
            while (posIni.GetValue("EDI", "autoclose") != "1")
            {
                if (DateTime.Now - lastThread >= TimeSpan.FromMinutes(1))
                {
                    lastThread = DateTime.Now;
                    mainBLL.CommandThread();
                }
                mainBLL.Command(posIni.GetValue("datachange", "command"));
                mainBLL.Command(posIni.GetValue("datachange", "unload_command"));
                Thread.Sleep(3000);
            }
            log4net.LogManager.GetLogger("SYSLOG").Info("数据交换程序退出");
        }
    }
}
