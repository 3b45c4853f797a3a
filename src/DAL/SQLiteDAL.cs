/*
 * Reads and writes tables of the SQLite file named by each call's dbPath. GetDataTable reads a
 * whole table, AddTableList runs a supplied script such as table definitions, and AddRange turns a
 * DataTable into batched INSERT scripts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Utility;

namespace DAL
{
    public class SQLiteDAL
    {
        SQLiteHelper sqliteHelper = new SQLiteHelper();

        #region sqlite

        /// <summary>
        /// 获取表数据
        /// </summary>
        public DataTable GetDataTable(string tableName, string dbPath)
        {
            string sql = "select * from " + tableName;
            return sqliteHelper.ExecuteDataTable(sql, dbPath);
        }

        /// <summary>
        /// 添加表结构语句集合
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="dbPath"></param>
        /// <returns></returns>
        public int AddTableList(string sql, string dbPath)
        {
            return sqliteHelper.ExecuteNonQuery(sql, dbPath);
        }

        /// <summary>
        /// 批量数据插入sqlite数据
        /// </summary>
        /// <param name="tableName">数据表名称</param>
        /// <param name="dt">数据</param>
        /// <param name="dbPath">数据库文件位置</param>
        /// <returns></returns>
        public int AddRange(string tableName, DataTable dt, string dbPath)
        {
            //插入列
            StringBuilder cols = new StringBuilder();
            // The column list comes from the DataTable itself, so the SQLite table must have
            // columns with these names.
            foreach (DataColumn column in dt.Columns)
            {
                cols.Append("," + column.ColumnName);
            }
            cols = cols.Remove(0, 1);

            StringBuilder sbIns = new StringBuilder();
            StringBuilder sbValue = new StringBuilder();

            int resultCount = 0;

            foreach (DataRow r in dt.Rows)
            {
                foreach (DataColumn dc in dt.Columns)
                {
                    // Applies the same value rules as OdbcDAL.AddRange: DateTime values become
                    // formatted text, quotes are doubled, DBNull becomes an unquoted null, and
                    // everything else is quoted.
                    object value = r[dc];
                    if (dc.DataType == typeof(DateTime) && value != DBNull.Value)
                    {
                        value = Convert.ToDateTime(value).ToString("yyyy-MM-dd HH:mm:ss");
                    }
                    if (value != null && value.ToString().Contains("'"))
                    {
                        value = value.ToString().Replace("'", "''");
                    }
                    sbValue.Append(value == DBNull.Value ? ",null" : string.Format(",'{0}'", value));
                }
                sbIns.Append(string.Format("insert into {0}({1})values({2});", tableName, cols, sbValue.Remove(0, 1)));
                sbValue.Length = 0;
                resultCount++;

                // Rows go out in batches of 1000; for example, 2,500 rows run as scripts ending at
                // 1,000, 2,000 and 2,500. Each batch is a separate helper call, so a failing batch
                // returns -1 while earlier batches stay written. An empty table returns 0 without
                // touching the database.
                if (resultCount % 1000 == 0 || resultCount == dt.Rows.Count)
                {
                    int result = sqliteHelper.ExecuteNonQuery(sbIns.ToString(), dbPath);
                    sbIns.Length = 0;
                    if (result <= 0)
                    {
                        return -1;
                    }
                }
            }

            return resultCount;
        }
        #endregion
    }
}
