/*
 * Downloads product pictures into a local sppic folder when the local downsppic setting is "1",
 * resuming from a marker stored under tb_sppic_nlast. Each picture is saved under its product id
 * with the extension of its source path. The marker moves to the last row's nlast only after every
 * row has downloaded. Exceptions are logged and not rethrown.
 */
using log4net;
using System;
using System.Data;
using System.IO;

namespace BLL
{
    public class PictureBLL : BaseBLL
    {
        private static readonly ILog Log = LogManager.GetLogger("THRLOG");

        /// <summary>
        /// 下载商品图片(多线程)
        /// </summary>
        public void DownloadPicture()
        {
            try
            {
                //POS启动时是否下载商品图片
                if (odbcDAL.GetLocal("downsppic") == "1")
                {
                    string nlast = odbcDAL.GetLocal("tb_sppic_nlast");
                    if (string.IsNullOrEmpty(nlast))
                    {
                        // A missing or empty marker starts from "0", which is passed to GetSpPic.
                        nlast = "0";
                    }
                    DataTable dtSpPic = odbcDAL.GetSpPic(nlast);
                    if (dtSpPic != null && dtSpPic.Rows.Count > 0)
                    {
                        Log.Info("开始下载商品图片......");
                        string localNlast = string.Empty;
                        // The path is built by plain concatenation and is not resolved, so
                        // _BaseDirectory needs a trailing separator for the ..\..\ steps to start
                        // from it.
                        string outfolder = _BaseDirectory + @"..\..\sppic\";
                        if (!Directory.Exists(outfolder))
                        {
                            Directory.CreateDirectory(outfolder);
                        }
                        for (int i = 0; i < dtSpPic.Rows.Count; i++)
                        {
                            string id_sp = dtSpPic.Rows[i]["id_sp"].ToString();
                            string pic_path = dtSpPic.Rows[i]["pic_path"].ToString();
                            // Keeps the extension of the last path segment with its dot, for example
                            // ".jpg" from "a/b.jpg", and none when that segment has no dot.
                            string fileType = Path.GetExtension(pic_path);
                            // Files are named by product id, so id_sp 1001 with a .png source
                            // becomes 1001.png, and each product maps to one file name.
                            string outpath = outfolder + id_sp + fileType;
                            // A failed download stops the batch and leaves the marker, so the batch
                            // is fetched again next time.
                            if (!Utility.HttpUtil.DownLoad(pic_path, outpath))
                            {
                                break;
                            }
                            // Reached only after a successful download; a last row with an empty
                            // nlast leaves the stored marker unchanged.
                            if (i == (dtSpPic.Rows.Count - 1))
                            {
                                localNlast = dtSpPic.Rows[i]["nlast"].ToString();
                            }
                        }
                        if (!string.IsNullOrEmpty(localNlast))
                        {
                            odbcDAL.UpdateLocal("tb_sppic_nlast", localNlast);
                        }
                        Log.Info("商品图片下载完成");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("商品图片下载出错：" + e.Message);
            }
        }
    }
}
