/*
 * Holds the state shared by the windows: database settings, conversion items, selected tables and
 * the last result. It also starts a conversion with a timestamped backup file and sends each
 * progress line to the main window's TransWorder through ReportProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DataConverter.Core;
using DataConverter.Core.Model;
using EVMETOR.DataConverter.Views;

namespace EVMETOR.DataConverter.Common
{
    /// <summary>
    /// 转换的状态与执行
    /// </summary>
    public class TransHelper
    {
        /// <summary>
        /// 备份目录
        /// </summary>
        public static readonly string BackupPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backup");

        /// <summary>
        /// 主界面
        /// </summary>
        public TransMain transPage;

        /// <summary>
        /// 数据库设置
        /// </summary>
        public UserSettingInfo UserSettingInfo { get; set; }

        /// <summary>
        /// 转换项
        /// </summary>
        public Dictionary<string, DataType> TrasDataTypeList { get; set; }

        /// <summary>
        /// 要转换的表
        /// </summary>
        public List<TransTableInfo> TrasTableList { get; set; }

        /// <summary>
        /// 转换结果
        /// </summary>
        public TransResponse TransResponse { get; set; }

        /// <summary>
        /// 按源库版本重新取转换项，未设置源库时为空
        /// </summary>
        public void SetDataTypeList()
        {
            // Without settings or a source database, the item list is set to null rather than
            // loaded for the first version, so callers must check it.
            if (this.UserSettingInfo == null || this.UserSettingInfo.SourceDB == null)
            {
                this.TrasDataTypeList = null;
            }
            else
            {
                this.TrasDataTypeList = DataType.GetTrasList(this.UserSettingInfo.SourceDB.VersionName);
            }
        }

        /// <summary>
        /// 备份后转换，日志报告给主界面
        /// </summary>
        public void TransData()
        {
            // Names have one-second precision, so two runs in the same second get the same file
            // name and the later backup overwrites the earlier one.
            string backupFile = Path.Combine(BackupPath, DateTime.Now.ToString("yyyyMMddHHmmss") + ".xml");
            // TrasTableList and UserSettingInfo must be set first. The conversion runs on the
            // calling thread, and each log line gets a newline and is passed to ReportProgress
            // with 0 as its first argument.
            this.TransResponse = TransTableInfo.TransData(this.UserSettingInfo, this.TrasTableList, backupFile,
                text => this.transPage.TransWorder.ReportProgress(0, text + Environment.NewLine));
        }
    }
}
