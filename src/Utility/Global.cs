using System.Configuration;

namespace Utility
{
    /// <summary>
    /// 全局设置
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// 门店数据库的ODBC连接字符串（程序配置文件 connectionStrings 中的 odbc）
        /// </summary>
        public static string GetOdbcName()
        {
            return ConfigurationManager.ConnectionStrings["odbc"].ConnectionString;
        }
    }
}
