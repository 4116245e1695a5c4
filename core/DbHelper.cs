/*
 * Static helpers that run SQL through a DBInfo. Each call opens and disposes its own connection,
 * so separate calls never share a connection or a transaction. Backup saves whole tables together
 * with their schema to an XML file through a DataSet. Restore reads that file back, empties each
 * table and reinserts its rows through Insert.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DataConverter.Core.Model;

namespace DataConverter.Core.DatabaseAccess
{
    /// <summary>
    /// 数据库访问，每次调用打开自己的连接
    /// </summary>
    public static class DbHelper
    {
        /// <summary>
        /// 查询
        /// </summary>
        public static DataTable Query(DBInfo db, string sql)
        {
            // The connection, command and reader are disposed in reverse order. The DataTable is
            // fully loaded before the reader closes, so the returned table no longer needs the
            // connection.
            using (DbConnection connection = db.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (DbDataReader reader = command.ExecuteReader())
                {
                    var table = new DataTable();
                    table.Load(reader);
                    return table;
                }
            }
        }

        /// <summary>
        /// 执行，返回影响的行数
        /// </summary>
        public static int Execute(DBInfo db, string sql)
        {
            using (DbConnection connection = db.OpenConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 把所有行插入与 TableName 同名的表
        /// </summary>
        public static void Insert(DBInfo db, DataTable table)
        {
            // The names and order of the DataTable's columns must match the target columns, and
            // values are bound by position: row[i] goes to column i. For example, columns BrandNo
            // and BrandName give "INSERT INTO brand (BrandNo, BrandName) VALUES (@p0, @p1)".
            List<string> columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            using (DbConnection connection = db.OpenConnection())
            using (DbTransaction transaction = connection.BeginTransaction())
            using (DbCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "INSERT INTO " + table.TableName + " (" + string.Join(", ", columns)
                    + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
                // One parameter per column is created once and reused for every row; only its
                // Value changes.
                for (int i = 0; i < columns.Count; i++)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    command.Parameters.Add(parameter);
                }
                foreach (DataRow row in table.Rows)
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        command.Parameters[i].Value = row[i];
                    }
                    // All rows of the table are committed together. If any insert throws, the
                    // transaction is disposed without Commit, which rolls back this table's rows.
                    // An empty table commits nothing.
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// 把各表的数据连同架构备份到文件
        /// </summary>
        public static void Backup(DBInfo db, IEnumerable<string> tables, string file)
        {
            var dataSet = new DataSet("Backup");
            foreach (string tableName in tables)
            {
                DataTable table = Query(db, "SELECT * FROM " + tableName);
                // Query returns an unnamed table. Naming it after the source table is what lets
                // Restore find the table to refill from the file.
                table.TableName = tableName;
                dataSet.Tables.Add(table);
            }
            // WriteSchema stores the column types in the file, so ReadXml gives typed columns back
            // instead of strings.
            dataSet.WriteXml(file, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// 从备份文件恢复：清空每个表再插入备份的数据
        /// </summary>
        public static void Restore(DBInfo db, string file)
        {
            var dataSet = new DataSet();
            dataSet.ReadXml(file);
            foreach (DataTable table in dataSet.Tables)
            {
                // Each table is emptied and refilled over separate connections. A failure part way
                // leaves the earlier tables restored and the current one possibly empty. Tables
                // that are not in the file stay untouched.
                Execute(db, "DELETE FROM " + table.TableName);
                Insert(db, table);
            }
        }
    }
}
