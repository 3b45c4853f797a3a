/*
 * Runs SQL against a SQLite file named per call, each time on a new unpooled connection that is
 * closed before the method returns.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace Utility
{
    /// <summary>
    /// SQLite 中间数据库访问
    /// </summary>
    public class SQLiteHelper
    {
        /// <summary>
        /// 路径中的反斜杠换成本系统的目录分隔符（SQLite 本地库不经过 Mono 的路径映射）
        /// </summary>
        private static SqliteConnection Open(string dbPath)
        {
            // For example, "data\pos.db" becomes "data/pos.db" on Linux and stays as is on
            // Windows; Pooling=False releases the file handle as soon as the connection is
            // disposed.
            SqliteConnection conn = new SqliteConnection("Data Source=" + dbPath.Replace('\\', System.IO.Path.DirectorySeparatorChar) + ";Pooling=False");
            conn.Open();
            return conn;
        }

        public DataTable ExecuteDataTable(string sql, string dbPath)
        {
            using (SqliteConnection conn = Open(dbPath))
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                DataTable dt = new DataTable();
                // Load copies every row before the reader and connection close, so the table
                // outlives them.
                dt.Load(reader);
                return dt;
            }
        }

        public int ExecuteNonQuery(string sql, string dbPath)
        {
            using (SqliteConnection conn = Open(dbPath))
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
