/*
 * Starts folder\program directly, without the shell, with folder as its working directory, and
 * returns without waiting for it to exit.
 */
using System.Diagnostics;
using System.IO;

namespace Utility
{
    public static class ShellUtil
    {
        /// <summary>
        /// 在程序所在目录启动程序
        /// </summary>
        public static void Execute(string program, string folder)
        {
            Process.Start(new ProcessStartInfo(Path.Combine(folder, program)) { WorkingDirectory = folder, UseShellExecute = false });
        }
    }
}
