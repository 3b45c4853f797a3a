/*
 * Runs raw SQL against the shop database over ODBC, opening a fresh connection from
 * Global.GetOdbcName on every call and disposing it before returning. ExecuteList builds on
 * ExecuteDataTable to map rows onto objects by column name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Reflection;

namespace Utility
{
    /// <summary>
    /// 门店数据库（ODBC）访问
    /// </summary>
    public class OdbcHelper
    {
        public object ExecuteScalar(string sql)
        {
            using (OdbcConnection conn = new OdbcConnection(Global.GetOdbcName()))
            using (OdbcCommand cmd = new OdbcCommand(sql, conn))
            {
                conn.Open();
                // Returns the first column of the first row; null when there are no rows,
                // DBNull.Value when that cell is null.
                return cmd.ExecuteScalar();
            }
        }

        public int ExecuteNonQuery(string sql)
        {
            using (OdbcConnection conn = new OdbcConnection(Global.GetOdbcName()))
            using (OdbcCommand cmd = new OdbcCommand(sql, conn))
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public DataTable ExecuteDataTable(string sql)
        {
            return ExecuteDataTable(sql, null);
        }

        public DataTable ExecuteDataTable(string sql, string tableName)
        {
            DataTable dt = new DataTable(tableName);
            using (OdbcConnection conn = new OdbcConnection(Global.GetOdbcName()))
            using (OdbcDataAdapter da = new OdbcDataAdapter(sql, conn))
            {
                // Fill opens and closes the connection itself, so no Open call is needed.
                da.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// 查询结果按列名转换为对象列表
        /// </summary>
        public IEnumerable<T> ExecuteList<T>(string sql) where T : new()
        {
            DataTable dt = ExecuteDataTable(sql);
            List<T> list = new List<T>();
            foreach (DataRow row in dt.Rows)
            {
                T model = new T();
                foreach (PropertyInfo property in typeof(T).GetProperties())
                {
                    // Columns with no matching property and properties with no column are skipped,
                    // and a NULL cell leaves the property at its default.
                    if (dt.Columns.Contains(property.Name) && row[property.Name] != DBNull.Value)
                    {
                        // Convert.ChangeType needs a target it can convert to, such as string, int
                        // or decimal; for example, an int cell 3 in a string property becomes "3".
                        property.SetValue(model, Convert.ChangeType(row[property.Name], property.PropertyType));
                    }
                }
                list.Add(model);
            }
            return list;
        }
    }
}
