/*
 * Runs the data-exchange commands and starts the background tasks. Command takes a command name
 * and serializes all calls through one static lock. It records progress in the datachange section
 * of the POS ini: the running command, start and end times, and an ok/error state for some
 * commands. When the ediset model setting is "xml" the work goes to WebAPIBLL, and otherwise to
 * WebServiceBLL; both are called through Init, Receive, Request, Send and Resend. CommandAll
 * chains Init, Receive, Request and Send, and may pause and receive again. CommandThread starts
 * five independent download and notification tasks, each on its own thread.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Model;
using Newtonsoft.Json;
using log4net;
using Utility;

namespace BLL
{
    public class MainBLL : BaseBLL
    {
        /// <summary>
        /// Each MainBLL instance holds its own helper objects, while the lock and counter below are
        /// static and shared by every instance.
        /// </summary>
        private AdvertBLL AdvertBLL = new AdvertBLL();
        private PictureBLL PictureBLL = new PictureBLL();
        private OrderBLL OrderBLL = new OrderBLL();
        private NotifyBLL NotifyBLL = new NotifyBLL();
        private MessageBLL MessageBLL = new MessageBLL();
        private WebServiceBLL WebServiceBLL = new WebServiceBLL();
        private WebAPIBLL WebAPIBLL = new WebAPIBLL();

        /// <summary>
        /// Because this is static, Command runs one call at a time across all MainBLL instances and
        /// threads; a second caller waits until the first has finished its whole transfer.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Numbers the runs in the start and end log lines. It starts at 1 and is only incremented
        /// under _lock, after a run has passed the early checks.
        /// </summary>
        private static int InvokeCount = 1;

        /// <summary>
        /// 数据交换命令
        /// </summary>
        /// <param name="type">命名类型：all=完整传输、jbzl=基本资料、ywzl=业务资料</param>
        public void Command(string type = null)
        {
            lock (_lock)
            {
                // A null or empty type returns before anything is logged or written, and the
                // counter is not advanced.
                if (string.IsNullOrEmpty(type))
                {
                    return;
                }
                // Without an exchange address, the command key is cleared before returning.
                if (string.IsNullOrEmpty(_edi_url))
                {
                    _pos_ini.SetValue("datachange", "command", "");
                    Log.Error("     未找到数据交换地址，请验证门店后再试！");
                    return;
                }
                // Contains is a substring test on this comma-joined text. Any fragment of it
                // passes, reaches the switch, matches no case, and only logs and counts the run.
                if (!"all,jbzl,ywzl,first,unload".Contains(type))
                {
                    return;
                }
                Log.Info("----------第" + InvokeCount + "次数据传输开始----------");
                // time_now is taken before the work starts and written as time_b, while time_e is
                // read fresh after the work ends.
                string time_now = DateTime.Now.ToString("HH:mm:ss");
                switch (type)
                {
                    case "all":
                        // The running marker is written before the login check and is reset to
                        // empty when no user is logged in.
                        _pos_ini.SetValue("datachange", "command", "all_run");
                        if (string.IsNullOrEmpty(_username))
                        {
                            Log.Error("     请登录POS后再进行数据交换");
                            _pos_ini.SetValue("datachange", "command", "");
                        }
                        else
                        {
                            _pos_ini.SetValue("datachange", "time_b", time_now);
                            // The boolean from CommandAll is not recorded here; only jbzl stores
                            // an ok/error state for this chain.
                            CommandAll();
                            _pos_ini.SetValue("datachange", "time_e", DateTime.Now.ToString("HH:mm:ss"));
                            _pos_ini.SetValue("datachange", "command", "");
                        }
                        break;
                    // jbzl runs the same chain as all but skips the login check, and records its
                    // outcome in jbzl_state.
                    case "jbzl":
                        _pos_ini.SetValue("datachange", "command", "jbzl_run");
                        _pos_ini.SetValue("datachange", "time_b", time_now);
                        if (CommandAll())
                        {
                            _pos_ini.SetValue("datachange", "jbzl_state", "ok");
                        }
                        else
                        {
                            _pos_ini.SetValue("datachange", "jbzl_state", "error");
                        }
                        _pos_ini.SetValue("datachange", "time_e", DateTime.Now.ToString("HH:mm:ss"));
                        _pos_ini.SetValue("datachange", "command", "");
                        break;
                    case "ywzl":
                        if (string.IsNullOrEmpty(_username))
                        {
                            Log.Error("     请登录POS后再进行数据交换");
                            _pos_ini.SetValue("datachange", "command", "");
                        }
                        else
                        {
                            _pos_ini.SetValue("datachange", "time_b", time_now);
                            _pos_ini.SetValue("datachange", "command", "ywzl_run");
                            // Any model value other than "xml", including an empty one, selects
                            // the web service path.
                            if (_edi_ini.GetValue("ediset", "model") != "xml")
                            {
                                if (this.WebServiceBLL.Send())
                                {
                                    _pos_ini.SetValue("datachange", "ywzl_state", "ok");
                                }
                                else
                                {
                                    _pos_ini.SetValue("datachange", "ywzl_state", "error");
                                }
                            }
                            else
                            {
                                if (this.WebAPIBLL.Send())
                                {
                                    _pos_ini.SetValue("datachange", "ywzl_state", "ok");
                                }
                                else
                                {
                                    _pos_ini.SetValue("datachange", "ywzl_state", "error");
                                }
                            }
                            _pos_ini.SetValue("datachange", "time_e", DateTime.Now.ToString("HH:mm:ss"));
                            _pos_ini.SetValue("datachange", "command", "");
                        }
                        break;
                    // first calls only Init and has no login check. On success it clears reset and
                    // may start the checkout program; on failure time_e is not written.
                    case "first":
                        _pos_ini.SetValue("datachange", "time_b", time_now);
                        _pos_ini.SetValue("datachange", "command", "first_run");
                        if (_edi_ini.GetValue("ediset", "model") != "xml")
                        {
                            if (!this.WebServiceBLL.Init())
                            {
                                Log.Info("初始化数据失败");
                                _pos_ini.SetValue("datachange", "command", "");
                            }
                            else
                            {
                                _pos_ini.SetValue("datachange", "time_e", DateTime.Now.ToString("HH:mm:ss"));
                                _pos_ini.SetValue("datachange", "command", "");
                                _pos_ini.SetValue("datachange", "reset", "");

                                string resetrunfile = _pos_ini.GetValue("datachange", "resetrunfile");
                                // Keeps everything before the last backslash, so
                                // C:\pos\yunpos\run.exe gives C:\pos\yunpos. A path with no
                                // backslash makes LastIndexOf return -1 and Substring throw; the
                                // exception leaves Command with the lock released and the command
                                // key already cleared.
                                string velleraPath = resetrunfile.Substring(0, resetrunfile.LastIndexOf('\\')); //yunpos路径
                                // The checkout program is started only if no process named
                                // "vellera" is running, so a repeat first download does not open
                                // a second copy.
                                if (Process.GetProcessesByName("vellera").Length == 0)
                                {
                                    Log.Info("完整下载完成，正在启动POS程序");
                                    ShellUtil.Execute("vellera", velleraPath);
                                    // autoclose in the EDI section is set to 0 only when this call
                                    // started the program.
                                    _pos_ini.SetValue("EDI", "autoclose", "0");
                                }
                            }
                        }
                        else
                        {
                            if (!this.WebAPIBLL.Init())
                            {
                                Log.Info("初始化数据失败");
                                _pos_ini.SetValue("datachange", "command", "");
                            }
                            else
                            {
                                _pos_ini.SetValue("datachange", "time_e", DateTime.Now.ToString("HH:mm:ss"));
                                _pos_ini.SetValue("datachange", "command", "");
                                _pos_ini.SetValue("datachange", "reset", "");

                                string resetrunfile = _pos_ini.GetValue("datachange", "resetrunfile");
                                string velleraPath = resetrunfile.Substring(0, resetrunfile.LastIndexOf('\\')); //yunpos路径
                                if (Process.GetProcessesByName("vellera").Length == 0)
                                {
                                    Log.Info("完整下载完成，正在启动POS程序");
                                    ShellUtil.Execute("vellera", velleraPath);
                                    _pos_ini.SetValue("EDI", "autoclose", "0");
                                }

                            }
                        }
                        break;
                    // unload writes its running marker to unload_command instead of command, calls
                    // Resend, and has no login check.
                    case "unload":
                        _pos_ini.SetValue("datachange", "time_b", time_now);
                        _pos_ini.SetValue("datachange", "unload_command", "unload_run");
                        if (_edi_ini.GetValue("ediset", "model") != "xml")
                        {
                            if (this.WebServiceBLL.Resend())
                            {
                                _pos_ini.SetValue("datachange", "unload_state", "ok");
                            }
                            else
                            {
                                _pos_ini.SetValue("datachange", "unload_state", "error");
                            }
                        }
                        else
                        {
                            if (this.WebAPIBLL.Resend())
                            {
                                _pos_ini.SetValue("datachange", "unload_state", "ok");
                            }
                            else
                            {
                                _pos_ini.SetValue("datachange", "unload_state", "error");
                            }
                        }
                        _pos_ini.SetValue("datachange", "unload_command", "");
                        _pos_ini.SetValue("datachange", "time_e", DateTime.Now.ToString("HH:mm:ss"));

                        break;
                }
                Log.Info("----------第" + InvokeCount + "次数据传输结束----------");
                // Advanced only after a run reaches the switch; the early returns leave it
                // unchanged.
                InvokeCount++;
            }

        }

        /// <summary>
        /// 完整数据交换执行业务
        /// </summary>
        private bool CommandAll()
        {
            // The receive setting decides the second pass: only the text false, in any letter
            // case, skips it, while an empty or any other value keeps it.
            string urgent = _edi_ini.GetValue("ediset", "receive");
            int interval;
            // TryParse leaves interval at 0 when the setting is missing or not a number, and the
            // clamp below turns that into 3.
            int.TryParse(_edi_ini.GetValue("ediset", "interval"), out interval);
            if (_edi_ini.GetValue("ediset", "model") != "xml")
            {
                // A failed Init clears the command key and returns false. This is the only false
                // result, because the outcomes of Receive, Request and Send are not checked.
                if (!this.WebServiceBLL.Init())
                {
                    Log.Info("初始化数据失败");
                    _pos_ini.SetValue("datachange", "command", "");
                    return false;
                }
                this.WebServiceBLL.Receive();
                this.WebServiceBLL.Request();
                this.WebServiceBLL.Send();
                if (!string.IsNullOrEmpty(urgent) && urgent.ToLower() == "false")
                {
                    return true;
                }

                // Non-positive values become 3 and values over 10 become 10, so 0 waits 3 s, 1
                // stays 1 s and 25 waits 10 s.
                if (interval <= 0)
                    interval = 3;
                if (interval > 10)
                    interval = 10;
                // The sleep blocks the calling thread while it holds the Command lock, so any
                // other command waits for it as well.
                Thread.Sleep(interval * 1000);
                // Receives a second time after the pause, making the order Receive, Request, Send,
                // then Receive again.
                this.WebServiceBLL.Receive();

                return true;
            }
            // Same sequence, early return and clamp for the xml model through WebAPIBLL.
            if (!this.WebAPIBLL.Init())
            {
                Log.Info("初始化数据失败");
                _pos_ini.SetValue("datachange", "command", "");
                return false;
            }
            this.WebAPIBLL.Receive();
            this.WebAPIBLL.Request();
            this.WebAPIBLL.Send();
            if (!string.IsNullOrEmpty(urgent) && urgent.ToLower() == "false")
            {
                return true;
            }
            if (interval <= 0)
                interval = 3;
            if (interval > 10)
                interval = 10;
            Thread.Sleep(interval * 1000);
            this.WebAPIBLL.Receive();
            return true;
        }

        /// <summary>
        /// (多线程)
        /// </summary>
        public void CommandThread()
        {
            // Each task runs on a new foreground thread that is started and never joined, so
            // CommandThread returns at once while the threads keep the process alive until they
            // end. None of them takes _lock, so they can run alongside Command.
            new Thread(new ThreadStart(AdvertBLL.DownloadAdvert)).Start();  //下载广告
            new Thread(new ThreadStart(PictureBLL.DownloadPicture)).Start();    //商品图片
            new Thread(new ThreadStart(OrderBLL.QueryLsddCountNew)).Start();    //网上订单接单
            new Thread(new ThreadStart(NotifyBLL.GetUnReadNotifyCountNew)).Start(); //系统通知
            new Thread(new ThreadStart(MessageBLL.SendMemberMessages)).Start();  // 微信会员消费通知
        }
    }
}
