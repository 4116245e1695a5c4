/*
 * Dialog that builds SQL Server connection settings for the source and target databases from the
 * shared view model and the two password boxes. It stores them in TransHelper and tests both
 * connections. It closes with DialogResult true only when both open; otherwise it shows the error
 * and stays open.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using DataConverter.Core.Model;
using EVMETOR.DataConverter.Common;
using EVMETOR.DataConverter.ViewModels;
using EVMETOR.Toolkit;
using EVMETOR.Toolkit.Windows;

namespace EVMETOR.DataConverter.Views
{
    /// <summary>
    /// 数据库设置
    /// </summary>
    public partial class UserSettingPage : DialogWindow
    {
        private TransHelper transHelper;

        public UserSettingPage(TransHelper transHelper)
        {
            InitializeComponent();
            this.transHelper = transHelper;
            // The main window's own DatabaseConfigModel is bound here, so values typed in this
            // dialog stay in that object after it closes.
            this.DataContext = transHelper.transPage.ViewModel;
        }

        #region Event

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            var model = (DatabaseConfigModel)this.DataContext;
            var userSetting = new UserSettingInfo
            {
                SourceDB = this.CreateDBInfo(model.SourceServer, model.SourceDatabase, model.SourceUser, this.txtSourcePassword.Password),
                TargetDB = this.CreateDBInfo(model.TargetServer, model.TargetDatabase, model.TargetUser, this.txtTargetPassword.Password)
            };
            userSetting.SourceDB.VersionName = model.VersionName;
            // The settings are stored before the tests, so even a failed connection replaces the
            // previous settings.
            this.transHelper.UserSettingInfo = userSetting;

            // The && operator short-circuits: the target is not tested when the source fails, so
            // only one error shows.
            if (this.InitDB(userSetting.SourceDB, "源数据库") && this.InitDB(userSetting.TargetDB, "目标数据库"))
            {
                this.DialogResult = true;
            }
        }

        #endregion

        #region Function

        private DBInfo CreateDBInfo(string server, string database, string user, string password)
        {
            // Null fields become empty strings because the builder rejects null for these
            // properties. A PasswordBox's Password is not null.
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = server ?? string.Empty,
                InitialCatalog = database ?? string.Empty,
                UserID = user ?? string.Empty,
                Password = password
            };
            // The caller sets VersionName, and it does so only for the source database.
            return new DBInfo { Factory = SqlClientFactory.Instance, ConnectionString = builder.ConnectionString };
        }

        /// <summary>
        /// 连接数据库，失败时提示原因
        /// </summary>
        private bool InitDB(DBInfo db, string name)
        {
            try
            {
                db.Init();
                return true;
            }
            catch (Exception ex)
            {
                this.Error(name + "连接失败：" + ex.Message);
                return false;
            }
        }

        #endregion
    }
}
