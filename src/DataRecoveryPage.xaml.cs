/*
 * Lists the backup XML files in the backup folder, newest name first, and restores the chosen one
 * into the target database held in the shared TransHelper settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using DataConverter.Core.DatabaseAccess;
using EVMETOR.DataConverter.Common;
using EVMETOR.Toolkit;
using EVMETOR.Toolkit.Windows;

namespace EVMETOR.DataConverter.Views
{
    /// <summary>
    /// 从转换前的备份恢复目标数据库
    /// </summary>
    public partial class DataRecoveryPage : DialogWindow
    {
        private TransHelper transHelper;

        public DataRecoveryPage(TransHelper transHelper)
        {
            InitializeComponent();
            this.transHelper = transHelper;
            if (Directory.Exists(TransHelper.BackupPath))
            {
                // Backup names are yyyyMMddHHmmss timestamps, so sorting the names in descending
                // order puts the latest first. If the folder does not exist, the list stays empty.
                this.lstBackup.ItemsSource = Directory.GetFiles(TransHelper.BackupPath, "*.xml").Select(Path.GetFileName).OrderByDescending(name => name).ToList();
            }
        }

        #region Event

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            if (this.lstBackup.SelectedItem == null)
            {
                this.Warning("请选择要恢复的备份！");
                return;
            }
            try
            {
                // Any exception from Restore is shown as an error instead of being thrown. This
                // includes the case where no settings have been entered yet.
                DbHelper.Restore(this.transHelper.UserSettingInfo.TargetDB, Path.Combine(TransHelper.BackupPath, (string)this.lstBackup.SelectedItem));
                this.Information("数据恢复完成！");
            }
            catch (Exception ex)
            {
                this.Error("数据恢复失败：" + ex.Message);
            }
        }

        #endregion
    }
}
