/*
 * Dialog form whose OK and Cancel buttons can each be hidden; it closes itself a fixed time after
 * it first appears.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Utility
{
    /// <summary>
    /// 提示对话框：两个按钮可分别显示，到时自动关闭
    /// </summary>
    public class MessageBox : Form
    {
        public MessageBox(string text, bool showOk, bool showCancel, string okText, string cancelText, int autoCloseMilliseconds)
        {
            Size = new Size(360, 160);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = text, Location = new Point(10, 10), Size = new Size(330, 60) });
            Controls.Add(new Button { Text = okText, Visible = showOk, DialogResult = DialogResult.OK, Location = new Point(160, 80) });
            Controls.Add(new Button { Text = cancelText, Visible = showCancel, DialogResult = DialogResult.Cancel, Location = new Point(250, 80) });
            // Interval must be at least 1, so an autoCloseMilliseconds of 0 or less throws here.
            Timer timer = new Timer { Interval = autoCloseMilliseconds };
            // The timer is stopped before closing so it fires once; an auto-closed modal dialog
            // returns Cancel from ShowDialog.
            timer.Tick += (s, e) => { timer.Stop(); Close(); };
            Shown += (s, e) => timer.Start();
        }
    }
}
