/*
 * Describes one target table filled by a source query, picks the tables to convert, and runs the
 * conversion. GetTrasTableList turns the ticked DataType items into a list of tables. TransData
 * then backs up the target tables, empties them and fills them one by one from the source,
 * reporting progress through a callback. Any exception stops the run and comes back as a failed
 * TransResponse instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataConverter.Core.DatabaseAccess;
using DataConverter.Core.Model;

namespace DataConverter.Core
{
    /// <summary>
    /// 转换表：在源库执行 Sql，结果写入目标表
    /// </summary>
    public class TransTableInfo
    {
        /// <summary>
        /// 转换项名称
        /// </summary>
        public string DataTypeName { get; set; }

        /// <summary>
        /// 目标表
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// 在源库执行的查询，列名即目标表的列名
        /// </summary>
        public string Sql { get; set; }

        /// <summary>
        /// 是否总部（只用于库存和成本价）
        /// </summary>
        public bool? IsHQ { get; set; }

        /// <summary>
        /// 取要转换的表：库存、成本价按总部或分店选其一
        /// </summary>
        public static List<TransTableInfo> GetTrasTableList(Dictionary<string, DataType> dataTypes, UserSettingInfo userSetting)
        {
            var list = new List<TransTableInfo>();
            foreach (DataType dataType in dataTypes.Values.Where(d => d.IsTrans))
            {
                foreach (TransTableInfo table in dataType.Tables)
                {
                    // For 库存 and 成本价, a table passes only if its IsHQ equals the user's choice. A
                    // table with null IsHQ equals neither true nor false, so it is skipped under
                    // these two items. For example, IsCreateHQStock true keeps the IsHQ=true table
                    // and drops the IsHQ=false one. Other items keep all their tables.
                    if ((dataType.Name == "库存" && table.IsHQ != userSetting.IsCreateHQStock)
                        || (dataType.Name == "成本价" && table.IsHQ != userSetting.IsCreateHQCost))
                    {
                        continue;
                    }
                    list.Add(table);
                }
            }
            return list;
        }

        /// <summary>
        /// 备份并清空目标表，再把源库的数据逐表写入目标库
        /// </summary>
        public static TransResponse TransData(UserSettingInfo userSetting, List<TransTableInfo> tables, string backupFile, Action<string> showLog)
        {
            try
            {
                // Several items may write to the same target table. Each such table is backed up
                // and emptied once, and the rows from all its queries accumulate in it.
                List<string> tableNames = tables.Select(t => t.TableName).Distinct().ToList();
                showLog("正在备份目标数据库……");
                Directory.CreateDirectory(Path.GetDirectoryName(backupFile));
                DbHelper.Backup(userSetting.TargetDB, tableNames, backupFile);
                showLog("已备份到：" + backupFile);
                foreach (string tableName in tableNames)
                {
                    // Every target table is emptied only after the backup file exists, and before
                    // any insert. A failure after this point leaves the target partly filled, and
                    // the backup is the way back.
                    DbHelper.Execute(userSetting.TargetDB, "DELETE FROM " + tableName);
                }
                foreach (TransTableInfo table in tables)
                {
                    showLog("正在转换" + table.DataTypeName + "（" + table.TableName + "）……");
                    var data = DbHelper.Query(userSetting.SourceDB, table.Sql);
                    // Insert writes to the table named here, using the query's column names as the
                    // target column names.
                    data.TableName = table.TableName;
                    DbHelper.Insert(userSetting.TargetDB, data);
                    showLog(table.DataTypeName + "（" + table.TableName + "）转换完成，共 " + data.Rows.Count + " 条");
                }
                showLog("转换完成");
                return new TransResponse { Success = true };
            }
            catch (Exception ex)
            {
                // Only the message is logged and returned, for example SQLite's "no such table:
                // bi_item" in the tests.
                showLog("转换失败：" + ex.Message);
                return new TransResponse { Success = false, Message = ex.Message };
            }
        }
    }
}
