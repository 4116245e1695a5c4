/*
 * Holds how to reach one database, as a provider factory plus a connection string, and opens new
 * connections from them. Init is a connection test: its flag is true only after a connection has
 * opened.
 */
using System.Data.Common;

namespace DataConverter.Core.Model
{
    /// <summary>
    /// 数据库连接信息
    /// </summary>
    public class DBInfo
    {
        /// <summary>
        /// 连接字符串
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// 数据库提供程序
        /// </summary>
        public DbProviderFactory Factory { get; set; }

        /// <summary>
        /// 源系统版本
        /// </summary>
        public string VersionName { get; set; }

        /// <summary>
        /// 是否已连接成功
        /// </summary>
        public bool DBInitSuccess { get; set; }

        /// <summary>
        /// 测试连接：连上时为 true，连不上时抛出异常
        /// </summary>
        public bool Init()
        {
            // The flag is reset first so a failed retry never keeps a true value from an earlier
            // success. If OpenConnection throws, the exception propagates and the flag stays
            // false.
            this.DBInitSuccess = false;
            using (this.OpenConnection())
            {
                this.DBInitSuccess = true;
            }
            return this.DBInitSuccess;
        }

        /// <summary>
        /// 打开一个新连接
        /// </summary>
        public DbConnection OpenConnection()
        {
            // Each call returns a new open connection that the caller owns and must dispose.
            // Nothing is cached, so every DbHelper call opens its own.
            DbConnection connection = this.Factory.CreateConnection();
            connection.ConnectionString = this.ConnectionString;
            connection.Open();
            return connection;
        }
    }
}
