/*
 * Runs conversion, backup and restore against SQLite files in the temp folder instead of SQL
 * Server, through the same DbHelper and TransTableInfo code. Each test instance creates new source
 * and target databases from multi-statement scripts. Each conversion uses only the 品牌 and 商品 items
 * of the eShop3 config.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DataConverter.Core.DatabaseAccess;
using DataConverter.Core.Model;
using Microsoft.Data.Sqlite;

namespace DataConverter.Core.Tests
{
    /// <summary>
    /// SQLite 代替 SQL Server
    /// </summary>
    public class TransDataTests
    {
        /// <summary>
        /// The source tables use source column names and the target tables use other names, such as
        /// BrandNo. A passing test therefore shows that the eShop3 queries alias source columns to
        /// the target names.
        /// </summary>
        private readonly DBInfo source = CreateDb(
            "CREATE TABLE bi_brand (brand_no TEXT, brand_name TEXT); INSERT INTO bi_brand VALUES ('01', 'A'), ('02', 'B');"
            + "CREATE TABLE bi_item (item_no TEXT, item_name TEXT, brand_no TEXT, sale_price REAL); INSERT INTO bi_item VALUES ('1001', 'Tea', '01', 3.5);");
        /// <summary>
        /// The 'Old' rows must be gone after a conversion and come back after a restore.
        /// </summary>
        private readonly DBInfo target = CreateDb(
            "CREATE TABLE brand (BrandNo TEXT, BrandName TEXT); INSERT INTO brand VALUES ('99', 'Old');"
            + "CREATE TABLE item (ItemNo TEXT, ItemName TEXT, BrandNo TEXT, SalePrice REAL); INSERT INTO item VALUES ('9001', 'Old tea', '99', 1.5);");
        private readonly List<string> log = new List<string>();

        [Fact]
        public void TransData_MovesTheSourceRowsIntoTheTargetTables()
        {
            Assert.True(this.Convert(TempFile()).Success);

            Assert.Equal(new[] { "01|A", "02|B" }, Rows(this.target, "brand"));
            Assert.Equal(new[] { "1001|Tea|01|3.5" }, Rows(this.target, "item"));
            Assert.Contains(this.log, l => l.Contains("brand") && l.Contains("共 2 条"));
            Assert.Contains(this.log, l => l.Contains("item") && l.Contains("共 1 条"));

            // A second run with a new backup file must still leave exactly two brand rows, which
            // shows that the target is emptied before inserting, not appended to.
            Assert.True(this.Convert(TempFile()).Success);
            Assert.Equal(new[] { "01|A", "02|B" }, Rows(this.target, "brand"));
        }

        [Fact]
        public void TransData_FailsWithTheDatabaseMessage()
        {
            // Without bi_item the item query fails after brand has already converted. TransData
            // returns the error instead of throwing it.
            DbHelper.Execute(this.source, "DROP TABLE bi_item");

            TransResponse response = this.Convert(TempFile());

            Assert.False(response.Success);
            Assert.Contains("no such table: bi_item", response.Message);
            Assert.Contains(this.log, l => l.Contains(response.Message));
        }

        [Fact]
        public void Restore_GivesBackTheTargetRowsOfTheBackup()
        {
            string backupFile = TempFile();
            // The backup is taken before the target is emptied, so restoring it gives back the old
            // rows.
            this.Convert(backupFile);

            DbHelper.Restore(this.target, backupFile);

            Assert.Equal(new[] { "99|Old" }, Rows(this.target, "brand"));
            Assert.Equal(new[] { "9001|Old tea|99|1.5" }, Rows(this.target, "item"));
        }

        [Fact]
        public void Init_SetsDBInitSuccessOnlyWhenTheDatabaseOpens()
        {
            Assert.True(this.source.Init());
            Assert.True(this.source.DBInitSuccess);

            // The data source lies under a folder that does not exist, so opening fails. Init lets
            // the SqliteException through and leaves the flag false.
            var missing = new DBInfo { Factory = SqliteFactory.Instance, ConnectionString = "Data Source=" + Path.Combine(TempFile(), "x.db") };
            Assert.Throws<SqliteException>(() => missing.Init());
            Assert.False(missing.DBInitSuccess);
        }

        /// <summary>
        /// 与 TransHelper 一样：按勾选取表，再转换
        /// </summary>
        private TransResponse Convert(string backupFile)
        {
            var dataTypes = DataType.GetTrasList("eShop3");
            foreach (DataType dataType in dataTypes.Values)
            {
                // Ticking only these two items replaces the config's default IsTrans values.
                dataType.IsTrans = dataType.Name == "品牌" || dataType.Name == "商品";
            }
            var userSetting = new UserSettingInfo { SourceDB = this.source, TargetDB = this.target };
            return TransTableInfo.TransData(userSetting, TransTableInfo.GetTrasTableList(dataTypes, userSetting), backupFile, this.log.Add);
        }

        private static DBInfo CreateDb(string sql)
        {
            // Each new temp path becomes a new SQLite database file when it is first opened.
            var db = new DBInfo { Factory = SqliteFactory.Instance, ConnectionString = "Data Source=" + TempFile() };
            DbHelper.Execute(db, sql);
            return db;
        }

        private static string TempFile()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        private static List<string> Rows(DBInfo db, string table)
        {
            // Each row becomes its values joined by "|" in column order, for example "01|A".
            return DbHelper.Query(db, "SELECT * FROM " + table).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToList();
        }
    }
}
