/*
 * Shows a wait window on a separate STA thread with its own message loop, so it keeps painting
 * while the caller is busy. Show returns only once the window is on screen, and Hide asks that
 * thread to close it.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Utility
{
    /// <summary>
    /// 数据加载提示窗口，在自己的界面线程中运行
    /// </summary>
    public static class LoadUtil
    {
        private static Form _form;

        public static void Show()
        {
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                Form form = new Form { Text = "EDI", Size = new Size(300, 100), StartPosition = FormStartPosition.CenterScreen, TopMost = true };
                form.Controls.Add(new Label { Text = "正在接收数据，请稍候......", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
                form.Shown += (s, e) => shown.Set();
                _form = form;
                Application.Run(form);
            });
            // A background thread cannot keep the process alive if Hide is never called.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            shown.WaitOne();
        }

        public static void Hide()
        {
            Form form = _form;
            _form = null;
            if (form != null)
            {
                // Close runs on the window's own thread through BeginInvoke; ending
                // Application.Run ends that thread.
                form.BeginInvoke(new MethodInvoker(form.Close));
            }
        }
    }
}
