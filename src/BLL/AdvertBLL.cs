/*
 * Downloads the advertisement pictures listed by the data layer into a shared folder and keeps a
 * local resume marker. The marker stored under tb_advert_nlast is passed to GetAdvert to select
 * rows. Rows are fetched in order, and the marker moves to the last row's nlast only after every
 * row has downloaded. Any exception from the folder, the data layer or a download is logged and
 * swallowed, so a caller on a worker thread never receives it.
 */
using System;
using System.IO;
using Model;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Data;
using log4net;

namespace BLL
{
    public class AdvertBLL : BaseBLL
    {
        /// <summary>
        /// Uses the same logger name as the other background task classes.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("THRLOG");

        /// <summary>
        /// 下载广告(多线程)
        /// </summary>
        public void DownloadAdvert()
        {
            try
            {
                //广告图片存放的路径
                string folderName = Path.GetFullPath(Path.Combine(_BaseDirectory, @"..\..\advertpic\"));
                // folderName is built with Path.Combine and GetFullPath and keeps its trailing
                // separator, so a file name can be appended to it directly. For a base of
                // C:\pos\edi\bin\ it resolves to C:\pos\advertpic\.
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }

                // A missing or empty marker becomes "0", which is passed to GetAdvert as the
                // starting point.
                string nlast = odbcDAL.GetLocal("tb_advert_nlast");
                if (string.IsNullOrEmpty(nlast))
                {
                    nlast = "0";
                }
                DataTable dtAdvert = odbcDAL.GetAdvert(nlast);
                if (dtAdvert != null && dtAdvert.Rows.Count > 0)
                {
                    Log.Info("开始下载广告图片......");
                    // Stays empty unless the final row downloads, and that is what keeps the
                    // stored marker unchanged after a break.
                    string localNlast = string.Empty;
                    for (int i = 0; i < dtAdvert.Rows.Count; i++)
                    {
                        string filename = dtAdvert.Rows[i]["filename"].ToString();
                        string filepath = dtAdvert.Rows[i]["filepath"].ToString();
                        string outpath = folderName + filename;
                        if (!Directory.Exists(folderName))
                        {
                            Directory.CreateDirectory(folderName);
                        }
                        if (Utility.HttpUtil.DownLoad(filepath, outpath))
                        {
                            // The marker moves only when the last row downloads; a failed row stops
                            // the batch and leaves the marker unchanged so the whole batch is
                            // fetched again.
                            if (i == (dtAdvert.Rows.Count - 1))
                            {
                                localNlast = dtAdvert.Rows[i]["nlast"].ToString();
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    // The marker is written only when it was set, so a last row with an empty
                    // nlast value also leaves it unchanged.
                    if (!string.IsNullOrEmpty(localNlast))
                    {
                        odbcDAL.UpdateLocal("tb_advert_nlast", localNlast);
                    }
                    Log.Info("广告图片下载完成");
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not the stack trace.
                Log.Error("广告图片下载出错：" + e.Message);
            }
        }
    }
}
