/*
 * Dialog that closes with DialogResult true only when the typed password equals the Password
 * setting from App.config, read through the shared Config instance. Otherwise it warns and stays
 * open.
 */
using System.Windows;
using EVMETOR.Core;
using EVMETOR.DataConverter.Properties;
using EVMETOR.Toolkit;
using EVMETOR.Toolkit.Windows;

namespace EVMETOR.DataConverter.Views
{
    /// <summary>
    /// 转换前校验密码
    /// </summary>
    public partial class CheckPassword : DialogWindow
    {
        public CheckPassword()
        {
            InitializeComponent();
        }

        #region Event

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtPassword.Password))
            {
                this.Warning("请输入密码！");
                return;
            }
            // If the Password setting is absent it reads as null, so no non-empty input matches.
            if (this.txtPassword.Password != Singleton<Config>.Instance.Password)
            {
                this.Warning("密码错误，请重新输入！");
                return;
            }
            this.DialogResult = true;
        }

        #endregion
    }
}
