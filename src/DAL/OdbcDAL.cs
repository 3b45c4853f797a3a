/*
 * Wraps SQL sent over ODBC to the POS database: it reads and upserts key/value settings in
 * ts_local and ts_parm_terrace, copies DataTables or reflected objects into tables as batched
 * INSERT scripts, and merges staging tables into their targets. The daily retail methods form a
 * staging cycle. Rows of td_ls_1 up to a date are copied into the _tmp tables along with their
 * td_ls_2 and td_ls_sk detail, and their totals can be compared. The staged rows then replace
 * matching rows in the td_ls_*c tables, and rows now present there are deleted from the live
 * tables. Values embedded in SQL text go through Escape or FormatNumber, while table names and
 * filters are inserted as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Odbc;
using Utility;
using System.Data;
using System.Data.SqlClient;

namespace DAL
{
    public class OdbcDAL : BaseDAL
    {
        OdbcHelper odbcHelper = new OdbcHelper();

        /// <summary>
        /// 基本信息表
        /// </summary>
        /// <returns></returns>
        public string GetLocal(string bm)
        {
            // ts_local is a bm/value store. When the helper returns null or DBNull,
            // Convert.ToString turns it into an empty string, which is why BaseBLL callers test
            // with IsNullOrEmpty.
            string sql = "select value from ts_local where bm='" + Escape(bm) + "'";
             return Convert.ToString(odbcHelper.ExecuteScalar(sql));
        }

        /// <summary>
        /// 防止数据库中出现两行版本
        /// </summary>
        public void Delete() {
            try{
                // When more than one edisoftversion row exists, all of them are deleted, not just
                // the extras. Any error is swallowed, so the method never reports failure.
                if (Convert.ToInt32(odbcHelper.ExecuteScalar("select count(1) from ts_parm_terrace where parmcode='edisoftversion'")) > 1) {
                    odbcHelper.ExecuteNonQuery("delete from ts_parm_terrace where parmcode='edisoftversion'");}
            }catch{ }
        }

        /// <summary>
        /// 参数信息表
        /// </summary>
        public string GetTerrace(string parmcode)
        {
            // Gives the same empty string as GetLocal for a parmcode that has no row.
            string sql = "select  parmvalue from ts_parm_terrace where parmcode='" + Escape(parmcode) + "'";
            return  Convert.ToString(odbcHelper.ExecuteScalar(sql));
        }


        /// <summary>
        /// 基本信息表
        /// </summary>
        public int UpdateLocal(string bm, string value)
        {
            //判断表中是否存在值，不存在insert，存在update
            int n = odbcHelper.ExecuteNonQuery("update ts_local set value= '" + Escape(value) + "' where bm='" + Escape(bm) + "'");
            // Upsert: the update runs first and the insert runs only when the update affected no
            // row, so this method does not insert a key twice. The count returned comes from
            // whichever statement ran last.
            if (n <= 0)
            {
                n = odbcHelper.ExecuteNonQuery("insert into ts_local (bm,value) values( '" + Escape(bm) + "','" + Escape(value) + "')");
            }
            return n;
        }

        #region 表头数据量

        /// <summary>
        /// 支付方式表数量统计
        /// </summary>
        /// <returns></returns>
        public int GetPayCount()
        {
            string sql = "select count(*) from tb_pay";
            return  Convert.ToInt32(odbcHelper.ExecuteScalar(sql));
        }

        /// <summary>
        /// 商品价格表
        /// </summary>
        public int GetShopspCount()
        {
            string sql = "select count(*) from tb_shopsp";
            return  Convert.ToInt32(odbcHelper.ExecuteScalar(sql));
        }

        /// <summary>
        /// 插入临时表数据
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public int AddRange(string tableName, DataTable dt, bool isDelete = true, bool writeLog = true)
        {
            if (isDelete)
            {
                // The truncate goes through odbcHelper before the transaction below is opened, so
                // rolling back the inserts does not restore the truncated rows.
                odbcHelper.ExecuteNonQuery("truncate table " + tableName + ";");
            }

            StringBuilder cols = new StringBuilder();

            //获取表结构
            DataTable dtStruct = odbcHelper.ExecuteDataTable("select * from " + tableName);
            foreach (DataColumn column in dtStruct.Columns)
            {
                cols.Append("," + column.ColumnName);
            }
            DataTable dtInsert = dtStruct.Clone();

            //读取穿过来的数据，并且复制到对应的中
            DataRow[] rows = dt.Select();
            // ImportRow copies values by column name. Source columns missing from the target are
            // dropped, and target columns absent from the source are left unset.
            for (int i = 0; i < rows.Length; i++)
            {
                dtInsert.ImportRow(rows[i]);
            }


            cols = cols.Remove(0, 1);
            StringBuilder sbIns = new StringBuilder();
            StringBuilder sbColumn = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();

            int resultCount = 0;
            // A dedicated connection is opened here so that every batch shares one transaction.
            OdbcConnection conn = new OdbcConnection(Global.GetOdbcName());
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }

            OdbcTransaction tx = conn.BeginTransaction();

            try
            {
                int count = 0;
                foreach (DataRow r in dtInsert.Rows)
                {
                    foreach (DataColumn dc in dtInsert.Columns)
                    {
                        // Names are matched by substring of the comma-joined list; since dtInsert
                        // was cloned from the same structure, every column passes.
                        if (cols.ToString().Contains(dc.ColumnName))
                        {
                            object value = r[dc];
                            // DateTime values become "yyyy-MM-dd HH:mm:ss" text and single quotes
                            // are doubled. DBNull becomes an unquoted null, and every other value
                            // is written quoted.
                            if (dc.DataType == typeof(DateTime) && value != DBNull.Value)
                            {
                                value = Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            if (value != null && value.ToString().Contains("'"))
                            {
                              value = value.ToString().Replace("'", "''");
                            }
                            sbColumn.Append("," + dc.ColumnName);
                            sbValue.Append(value == DBNull.Value ? ",null" : string.Format(",'{0}'", value));
                        }
                    }
                    sbIns.Append(string.Format("insert into {0}({1})values({2});", tableName, sbColumn.Remove(0, 1), sbValue.Remove(0, 1)));
                    sbValue.Length = 0;
                    sbColumn.Length = 0;
                    resultCount++;

                    int result = -2;
                    // Statements accumulate in sbIns and run every 5000 rows and at the last row.
                    // For example, 12,000 rows run as batches ending at 5,000, 10,000 and 12,000.
                    count++;
                    //行提交
                    if (count % 5000 == 0 || count == dtInsert.Rows.Count)
                    {
                        result = new OdbcCommand(sbIns.ToString(), conn, tx).ExecuteNonQuery();                        
                        sbIns.Length = 0;
                        Log.Info(string.Format("     导入临时表：{0}，记录数：{1}", tableName, count));
                        // A batch reporting no affected rows rolls back every earlier batch as
                        // well and returns -1, just as an exception does.
                        if (result <= 0)
                        {
                            tx.Rollback();
                            conn.Close();
                            return -1;
                        }
                    }
                }

                tx.Commit();
                conn.Close();
            }
            catch (Exception e)
            {
                tx.Rollback();
                conn.Close();
                Log.Error("     导入临时表：" + tableName + "失败，异常：" + e.Message);
                return -1;
            }
            // With an empty source no batch runs, so the method commits and returns 0. Otherwise
            // it returns the number of rows built.
            return resultCount;
        }

        #endregion

        #region 共享接收

        /// <summary>
        /// 表名
        /// </summary>
        public string GetNlast(string tableName)
        {
            // On an empty table max(nlast) is null, which becomes an empty string and is replaced
            // by "0". That gives GetSpPic or GetAdvert a watermark that FormatNumber can parse.
            string nlast = Convert.ToString(odbcHelper.ExecuteScalar("select max(nlast) from " + tableName));
            if (string.IsNullOrEmpty(nlast))
            {
                nlast = "0";
            }
            return nlast;
        }

        /// <summary>
        /// 共享接收表
        /// </summary>
        /// <returns></returns>
        public List<Model.Ts_Project_Receive> GetProjectReceive()
        {
            string sql = "select * from ts_project_receive";
            return odbcHelper.ExecuteList<Model.Ts_Project_Receive>(sql).ToList();
        }

        /// <summary>
        /// 最终数据更新到表
        /// </summary>
        /// <param name="table_name"></param>
        /// <param name="im_from"></param>
        /// <param name="im_filter"></param>
        public int InsertOrUpdate(string table_name, string im_from, string im_filter)
        {
            int n = 0;
            StringBuilder sbSql = new StringBuilder();

            // The three statements run as one batch. Target rows matched by im_filter against the
            // staging table are deleted, every staging row is inserted, and the staging table is
            // emptied. im_filter must correlate the two tables, and insert ... select * needs both
            // tables to have the same column order.
            sbSql.Append("delete from " + table_name + " where exists(select * from " + im_from + " where " + im_filter + ");");//删除exist临时表数据
            sbSql.Append("insert into " + table_name + " select * from " + im_from + ";");//插入不exist的数据
            sbSql.Append("delete from " + im_from + ";"); //清空临时表

            n = odbcHelper.ExecuteNonQuery(sbSql.ToString());
            // Logging happens only for a positive count; the value is whatever the helper reports
            // for the combined batch.
            if (n > 0)
            {
                Log.Info(string.Format("     导入正式表：{0}，记录数：{1}", table_name, n));
            }
            return n;
        }

        #endregion

        #region 共享上传

        /// <summary>
        /// 共享上传
        /// </summary>
        /// <returns></returns>
        public List<Model.Ts_Project_Send> GetProjectSend()
        {
            string sql = "select * from ts_project_send";
            return odbcHelper.ExecuteList<Model.Ts_Project_Send>(sql).ToList();
        }
        #endregion

        #region 报价单(零售)

        /// <summary>
        /// 按明细price报价单
        /// </summary>
        public List<Model.Tb_Shopsp> GetShopsps(string id_sp)
        {
            // Because of top 1, the list holds at most one row.
            string strSql = "select top 1 * from tb_shopsp where id='" + Escape(id_sp) + "'";
            return odbcHelper.ExecuteList<Model.Tb_Shopsp>(strSql).ToList();
        }
        #endregion

        #region 商品照片 (版本升级)

        /// <summary>
        /// 商品照片数据库
        /// </summary>
        public DataTable GetSpPic(string nlast)
        {
            // Returns only non-deleted pictures newer than the nlast watermark, oldest first, so a
            // caller can advance the watermark as it goes. FormatNumber throws on non-numeric
            // text.
            string strSql = string.Format(@"select * from tb_sp_pic where flag_delete=0 and nlast>{0} order by nlast asc",FormatNumber(nlast));
            return odbcHelper.ExecuteDataTable(strSql);
        }
        #endregion

        #region 广告图片 (版本升级)

        /// <summary>
        /// 广告图片数据库
        /// </summary>
        public DataTable GetAdvert(string nlast)
        {
            // Uses the same watermark scheme as GetSpPic, further limited to adverts whose
            // flag_state is 1.
            string strSql = string.Format(@"select filename, filepath, nlast from tb_advert where nlast > {0} and flag_delete = 0 and flag_state = 1 order by nlast asc ", FormatNumber(nlast));
            return odbcHelper.ExecuteDataTable(strSql);
        }
        #endregion

        #region 微信会员充值

        /// <summary>
        /// 获取门店名称
        /// </summary>
        public string GetCurrentShopName(string id_shop)
        {
            string sql = string.Format("select mc from tb_shop where id='{0}'",Escape(id_shop));
            return Convert.ToString(odbcHelper.ExecuteScalar(sql));
        }

        #endregion

        #region 检查版本升级

        public List<Model.Ts_Parm> GetParm() {
            string strSql = "select parmcode,parmvalue from ts_parm";
            return odbcHelper.ExecuteList<Model.Ts_Parm>(strSql).ToList();
        }

        #endregion

        
        #region 微信会员消费推送

        /// <summary>
        /// 获取一天的会员销售数据
        /// </summary>
        /// <param name="rq_b"></param>
        /// <param name="rq_e"></param>
        /// <returns></returns>
        public List<Model.SendWxTemplate> GetHyXf(string rq_b, string rq_e)
        {
            // The union merges td_ls_1 and td_ls_1c and drops duplicate rows. Only bills with a
            // non-empty member id, an rq inside the inclusive range, and an id not yet in
            // td_sendwxmessage come back. Once AddSendWxMessage stores an id, later calls skip
            // that bill.
            string sql = "select a.id, a.id_hy, a.je_ys, a.jf_yd_mxtotal, tb_hy.name from (select * from td_ls_1 union select * from td_ls_1c) a, tb_hy where ( a.id_hy = tb_hy.id ) and a.id_hy <> '' and a.rq  >= '" + Escape(rq_b) + "' and a.rq <= '" + Escape(rq_e) + "'and not exists (select 1 from td_sendwxmessage b where a.id = b.id)";
            return odbcHelper.ExecuteList<Model.SendWxTemplate>(sql).ToList();
        }

        /// <summary>
        /// 消费 充值卡收款
        /// </summary>
        /// <returns></returns>
        public IList<Model.Ts_Ls_Sk> GetVTdLsSk(string id_bill)
        {
            // Payments of one bill are summed per flag_type through the tb_pay join, and isnull
            // turns a null sum into 0.
            string sql = "select isnull(sum(a.je),0) je_czk,b.flag_type flag_type from v_td_ls_sk a, tb_pay b where a.id_pay = b.id  and a.id_bill ='"+ Escape(id_bill) + "' group by b.flag_type";
            return odbcHelper.ExecuteList<Model.Ts_Ls_Sk>(sql).ToList();
        }

        /// <summary>
        /// 根据会员ID查询会员卡号和电话号码
        /// </summary>
        public DataTable GetTbHy(string id_hy)
        {
            string sql = string.Format("select membercard, phone from tb_hy where id ='{0}'", Escape(id_hy));
            return odbcHelper.ExecuteDataTable(sql);
        }

        public int AddSendWxMessage(string id)
        {
            // The value list has a single entry and no column list, so it fits td_sendwxmessage
            // only while that table has one column.
            string sql = string.Format("insert into td_sendwxmessage values('{0}')", Escape(id));
            return odbcHelper.ExecuteNonQuery(sql);
        }


        /// <summary>
        /// 查询零售订单数量
        /// </summary>
        public int GetLsdd1cCount(string id)
        {
            string sql = "select count(1) from td_ls_dd_1c where id = '" + Escape(id) + "'";
            return Convert.ToInt32(odbcHelper.ExecuteScalar(sql));
        }

        /// <summary>
        /// 查询零售订单数量
        /// </summary>
        public int GetLsdd1Count(string id)
        {
            string sql = "select count(1) from td_ls_dd_1 where id = '" + Escape(id) + "'";
            return Convert.ToInt32(odbcHelper.ExecuteScalar(sql));
        }

        public int DeleteLsdd(string id)
        {
            // Removes the order id from both tables in one call; an id present in only one table
            // is still deleted there.
            string sql = string.Format("delete from td_ls_dd_1 where id='{0}';delete from td_ls_dd_1c where id='{0}';",Escape(id));
            return odbcHelper.ExecuteNonQuery(sql);
        }
        #endregion

        #region 每日零售单据导入导出

        public DataTable GetTableFields()
        {
            // At most one row comes back, and its columns match td_ls_dd_1.
            string sql = string.Format("select top 1 * from td_ls_dd_1");
            return odbcHelper.ExecuteDataTable(sql);
        }

        /// <summary>
        /// 增加
        /// </summary>
        /// <typeparam name="T">局部变量，把所有类型的T看做成整体子符串</typeparam>
        /// <param name="model"></param>
        /// <param name="tablename">实例化的表名称</param>
        public int Add<T>(T model, string tablename, string removefield)
        {
            // Each reflected property becomes a column of the same name. Every value is written as
            // a quoted string through Escape, so a null becomes ''.
            Dictionary<string, object> dictionary = ReflectUtil.GetProperties<T>(model);
            StringBuilder sbcolumns = new StringBuilder();
            StringBuilder sbvalues = new StringBuilder();
            foreach (KeyValuePair<string, object> kvp in dictionary)
            {
                // removefield is a comma list compared case-insensitively, e.g. "Id,Name" skips
                // properties id and NAME. Entries are not trimmed, so " Name" would not match.
                if (string.IsNullOrEmpty(removefield) || !removefield.ToLower().Split(',').Contains(kvp.Key.ToLower())) //removefield可以为空，removefield不为空，不包含removefield
                {
                    sbcolumns.Append("," + kvp.Key);
                    sbvalues.Append(",'" + Escape(kvp.Value) + "'");
                }
            }
            string sql = "insert into " + tablename + "(" + sbcolumns.Remove(0, 1) + ") values (" + sbvalues.Remove(0, 1) + ");";
            Log.Debug(sql);

            int n = odbcHelper.ExecuteNonQuery(sql);
            // Any non-positive count is reported as -1.
            if (n <= 0)
            {
                return -1;
            }
            return n;
        }

        /// <summary>
        /// 批量添加
        /// </summary>
        /// <param name="list"></param>
        public int AddRange<T>(List<T> list, string tablename)
        {
            int n = 0;
            int i = 0;

            StringBuilder sbSql = new StringBuilder();
            // Statements are sent every 500 items and at the last one; for example, 1,200 items go
            // out as batches ending at 500, 1,000 and 1,200. Unlike Add, there is no removefield
            // filter.
            foreach (T value in list)
            {
                i++;
                Dictionary<string, object> dictionary = ReflectUtil.GetProperties<T>(value);
                StringBuilder sbcolumns = new StringBuilder();
                StringBuilder sbvalues = new StringBuilder();
                foreach (KeyValuePair<string, object> kvp in dictionary)
                {
                    sbcolumns.Append("," + kvp.Key);
                    sbvalues.Append(",'" + Escape(kvp.Value) + "'");
                }

                string sql = "insert into " + tablename + "(" + sbcolumns.Remove(0, 1) + ") values (" + sbvalues.Remove(0, 1) + ");";

                sbSql.Append(sql);

                if (i % 500 == 0 || i == list.Count)//每500次循环插入一下
                {
                    string msg = sbSql.ToString();
                    Log.Debug(msg);
                    n = odbcHelper.ExecuteNonQuery(msg);
                    // A failing batch returns -1, but earlier batches have already been executed
                    // and stay in place because no transaction wraps them.
                    if (n <= 0)
                    {
                        return -1;
                    }
                    sbSql.Length = 0;
                }
            }
            // The return value is the count from the final batch only, or 0 for an empty list.
            return n;
        }

        public DataTable GetSkcTable(string rq_b, string rq_e)
        {
            // The left join combined with the where equality keeps only payments whose bill exists
            // in td_ls_1c within the inclusive rq range.
            string sql = string.Format(@"
                    select td_ls_skc.* 
                    from td_ls_skc 
                    left join td_ls_1c 
                    on td_ls_1c.id = td_ls_skc.id_bill 
                    where td_ls_skc.id_bill=td_ls_1c.id 
                    and td_ls_1c.rq>='{0}' 
                    and td_ls_1c.rq<='{1}'", Escape(rq_b), Escape(rq_e));
            // The second argument is td_ls_sk, not the queried td_ls_skc; GetLs1Table and
            // GetLs2Table follow the same pattern with td_ls_1 and td_ls_2.
            return odbcHelper.ExecuteDataTable(sql, "td_ls_sk");
        }
        public DataTable GetLs1Table(string rq_b, string rq_e)
        {

            string sql = string.Format(@"
                    select * from td_ls_1c 
                    where td_ls_1c.rq>='{0}' 
                    and td_ls_1c.rq<='{1}'", Escape(rq_b), Escape(rq_e));
            return odbcHelper.ExecuteDataTable(sql, "td_ls_1");
        }
        public DataTable GetLs2Table(string rq_b, string rq_e)
        {
            string sql = string.Format(@"
                    select td_ls_2c.* 
                    from td_ls_2c left join td_ls_1c 
                    on td_ls_1c.id = td_ls_2c.id_bill 
                    where td_ls_2c.id_bill=td_ls_1c.id 
                    and td_ls_1c.rq>='{0}' 
                    and td_ls_1c.rq<='{1}'", Escape(rq_b), Escape(rq_e));
            return odbcHelper.ExecuteDataTable(sql, "td_ls_2");
        }

        public int GetLs1Count(string datetime)
        {
            // Counts the headers still in td_ls_1 at or before the cut-off, i.e. the rows the
            // staging cycle has yet to move.
            string sql = string.Format("select count(1) from td_ls_1 where rq <= '{0}'", Escape(datetime));
            Log.Debug("     " + sql);
            return Convert.ToInt32(odbcHelper.ExecuteScalar(sql));
        }

        public int DeleteDataTmp()
        {
            // Clearing the three staging tables first keeps previously staged rows from being
            // moved again.
            string sql = "delete from td_ls_sk_tmp;delete from td_ls_2_tmp;delete from td_ls_1_tmp;";
            Log.Debug(string.Format("     清空临时表数据 {0}", sql));
            return odbcHelper.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// 插入临时表数据
        /// </summary>
        /// <param name="datetime">截止时间</param>
        /// <param name="pagesize">插入数据数量</param>
        /// <returns></returns>
        public int AddLs1Tmp(string datetime, int pagesize)
        {
            // top without order by picks any matching headers, up to pagesize. After
            // DeleteLs1ExistsTmp removes the moved rows, another call picks up the next set.
            string sql = string.Format(" insert into td_ls_1_tmp select top({0}) * from td_ls_1 where td_ls_1.rq <= '{1}';", pagesize, Escape(datetime));
            Log.Debug(string.Format("     插入数据到临时表 {0}", sql));
            return odbcHelper.ExecuteNonQuery(sql);
        }
        public int AddSkTmp()
        {
            // Joins on td_ls_1_tmp, so AddLs1Tmp must fill it first; AddLs2Tmp has the same
            // dependency.
            string sql = "insert into td_ls_sk_tmp select td_ls_sk.* from td_ls_sk,td_ls_1_tmp where td_ls_sk.id_bill=td_ls_1_tmp.id;";
            Log.Debug(string.Format("     插入数据到临时表 {0}", sql));
            return odbcHelper.ExecuteNonQuery(sql);
        }
        public int AddLs2Tmp()
        {
            string sql = "insert into td_ls_2_tmp select td_ls_2.* from td_ls_2,td_ls_1_tmp where td_ls_2.id_bill=td_ls_1_tmp.id;";
            Log.Debug(string.Format("     插入数据到临时表 {0}", sql));
            return odbcHelper.ExecuteNonQuery(sql);
        }
        public DataTable GetLs1TmpTotal()
        {
            // These header, detail and payment totals of the staged rows can be compared against
            // each other before the move. On an empty staging table each sum is null.
            string sql = "select sum(je_mxtotal), sum(je_ys) from td_ls_1_tmp;";
            return odbcHelper.ExecuteDataTable(sql);
        }
        public DataTable GetLs2TmpTotal()
        {
            string sql = "select sum(je) from td_ls_2_tmp;";
            return odbcHelper.ExecuteDataTable(sql);
        }
        public DataTable GetSkTmpTotal()
        {
            string sql = "select sum(je) from td_ls_sk_tmp;";
            return odbcHelper.ExecuteDataTable(sql);
        }
        public DataTable GetTmpDataTable(string table_name)
        {
            // table_name is the base name, e.g. "td_ls_1" reads td_ls_1_tmp.
            string sql = string.Format("select * from {0}_tmp", table_name);
            return odbcHelper.ExecuteDataTable(sql);
        }

        public int DeleteAddTmpTable()
        {
            // For each table, rows whose id already exists in the c table are deleted before the
            // staging rows are inserted, so no id is duplicated. All six statements go in one
            // call.
            string sql1 = "delete td_ls_skc from td_ls_sk_tmp where td_ls_sk_tmp.id=td_ls_skc.id;";
            string sql2 = "insert into td_ls_skc select * from td_ls_sk_tmp;";

            string sql3 = "delete td_ls_2c from td_ls_2_tmp  where  td_ls_2_tmp.id=td_ls_2c.id;";
            string sql4 = "insert into td_ls_2c select * from  td_ls_2_tmp;";

            string sql5 = "delete td_ls_1c from td_ls_1_tmp  where  td_ls_1_tmp.id=td_ls_1c.id;";
            string sql6 = "insert into td_ls_1c select * from  td_ls_1_tmp;";

            Log.Debug("     开始删除相同记录并插入业务记录：" + sql1 + sql2 + sql3 + sql4 + sql5 + sql6);
            return odbcHelper.ExecuteNonQuery(sql1 + sql2 + sql3 + sql4 + sql5 + sql6);
        }
        public int DeleteLs1ExistsTmp()
        {
            // Removes from the live table every row whose id now exists in the matching c table,
            // completing a staging cycle after DeleteAddTmpTable.
            string sql = "delete from td_ls_1 where exists(select 1 from td_ls_1c where td_ls_1c.id = td_ls_1.id);";
            Log.Debug("     " + sql);
            return odbcHelper.ExecuteNonQuery(sql);
        }
        public int DeleteLs2ExistsTmp()
        {
            string sql = "delete from td_ls_2 where exists(select 1 from td_ls_2c where td_ls_2c.id = td_ls_2.id);";
            Log.Debug("     " + sql);
            return odbcHelper.ExecuteNonQuery(sql);
        }
        public int DeleteSkExistsTmp()
        {
            string sql = "delete from td_ls_sk where exists(select 1 from td_ls_skc where td_ls_skc.id = td_ls_sk.id);";
            Log.Debug("     " + sql);
            return odbcHelper.ExecuteNonQuery(sql);
        }

        #endregion

        /// <summary>
        /// 转义字符串中的单引号
        /// </summary>
        private static string Escape(object value)
        {
            // Doubles each single quote, e.g. it's becomes it''s; a null value gives an empty
            // string.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 数值转为SQL数字文本
        /// </summary>
        private static string FormatNumber(string value)
        {
            // decimal.Parse uses the current culture and throws on empty or non-numeric text.
            // Invariant output keeps a period as the decimal separator, e.g. " 1500 " becomes
            // "1500".
            return decimal.Parse(value.Trim()).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
