/*
 * Runs a data-conversion dialog. It builds checkboxes for the data types that can be converted,
 * turns the user's choices into IsTrans flags and stock/cost options on a shared TransHelper, and
 * then runs the transfer on a BackgroundWorker. The TransHelper created in Init is the state that
 * all the handlers share, and the settings, restore and password dialogs are opened on top of it.
 * A start request must pass the database-settings check, select at least one item and be confirmed
 * by the password dialog before the worker starts. While the worker runs, the buttons are disabled
 * and progress text goes to the log; on completion a result message is shown and the buttons are
 * enabled again.
 */
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using EVMETOR.Core;
using DataConverter.Core;
using DataConverter.Core.Model;
using DataConverter.Core.DatabaseAccess;
using EVMETOR.DataConverter.Common;
using EVMETOR.DataConverter.ViewModels;
using System;
using System.Windows.Input;
using System.Collections.Generic;
using EVMETOR.DataConverter.Properties;
using System.Data.SqlClient;
using EVMETOR.Toolkit;
using EVMETOR.Toolkit.Windows;
using System.Security.Principal;


namespace EVMETOR.DataConverter.Views
{
    /// <summary>
    /// TransMain.xaml 的交互逻辑
    /// </summary>
    public partial class TransMain : DialogWindow
    {
        /// <summary>
        /// Shared conversion state: it holds the user settings, the data-type dictionary keyed by
        /// name and the table list, and it receives this window as transPage. It is created once in
        /// Init and passed to the settings and restore dialogs.
        /// </summary>
        private TransHelper transHelper;
        /// <summary>
        /// Source version name captured just before the settings dialog opens, so ShowUserSetting
        /// can tell whether the user changed the source and the checkbox panel must be rebuilt.
        /// </summary>
        private string SelectSourceVersion = string.Empty;
        /// <summary>
        /// Runs TransHelper.TransData off the UI thread. Its ProgressChanged and RunWorkerCompleted
        /// handlers touch controls directly, which works because a worker started from the UI
        /// thread raises them back on that thread.
        /// </summary>
        public System.ComponentModel.BackgroundWorker TransWorder;

        /// <summary>
        /// 记录上次调用UI线程的时间
        /// </summary>
        DateTime TimeForScrollToEnd = DateTime.Now;

        #region  Page Event

        public TransMain()
        {
            InitializeComponent();
            // Init must run after InitializeComponent because it reads and fills named controls
            // such as DataTypePanel, TransferHistory and btnOK.
            this.Init();
        }
        
        public DatabaseConfigModel ViewModel
        {
            // Returns null when the DataContext is not a DatabaseConfigModel.
            get { return this.DataContext as DatabaseConfigModel; }
            set { this.DataContext = value; }
        }

        private void RestoreCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command can also fire while the button is disabled, for example from a key
            // binding, so the IsEnabled check is what blocks it during a running transfer.
            if (!btnRestoreDB.IsEnabled)
                return;
            // Restoring needs both databases to be initialised, the same rule that starting a
            // conversion uses.
            if (!this.CheckDBSetting())
            {
                this.Warning("还没有配置数据库连接参数,请点击“数据库设置”进行配置!");
                return;
            }

            // The restore page gets the same TransHelper, so it works with whatever databases the
            // settings dialog configured.
            var dataRecovery = new DataRecoveryPage(transHelper) { Owner = this };
            dataRecovery.ShowDialog();
        }

        private void SettingCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!btnUserSetting.IsEnabled)
                return;
            this.ShowUserSetting();
        }

        private void OKCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!btnOK.IsEnabled)
                return;
            if (!this.CheckDBSetting())
            {
                this.Warning("还没有配置数据库连接参数,请点击“数据库设置”进行配置！");
                return;
            }

            // Refreshes the data-type dictionary before any flags are set, so every IsTrans
            // assignment below is made on that fresh set.
            transHelper.SetDataTypeList();
            bool isTrans = false;

            #region 按钮选中
            // The six fixed "other" checkboxes are matched by their Tag to dictionary keys. They
            // can only set IsTrans to true, and a key that is missing from the dictionary is
            // skipped silently.
            if (transHelper.TrasDataTypeList.ContainsKey(CheckBranchPrice.Tag.ToString()) && CheckBranchPrice.IsChecked == true)
            {
                transHelper.TrasDataTypeList[CheckBranchPrice.Tag.ToString()].IsTrans = true;
                isTrans = true;
            }
           

            if (transHelper.TrasDataTypeList.ContainsKey(CheckStore.Tag.ToString()) && CheckStore.IsChecked == true)
            {
                transHelper.TrasDataTypeList[CheckStore.Tag.ToString()].IsTrans = true;
                isTrans = true;
            }
            if (transHelper.TrasDataTypeList.ContainsKey(CheckBasePrice.Tag.ToString()) && CheckBasePrice.IsChecked == true)
            {
                transHelper.TrasDataTypeList[CheckBasePrice.Tag.ToString()].IsTrans = true;
                isTrans = true;
            }

            if (transHelper.TrasDataTypeList.ContainsKey(CheckTendVipInfo.Tag.ToString()) && CheckTendVipInfo.IsChecked == true)
            {
                transHelper.TrasDataTypeList[CheckTendVipInfo.Tag.ToString()].IsTrans = true;
                isTrans = true;
            }

            if (transHelper.TrasDataTypeList.ContainsKey(CheckSaleflowJc.Tag.ToString()) && CheckSaleflowJc.IsChecked == true)
            {
                transHelper.TrasDataTypeList[CheckSaleflowJc.Tag.ToString()].IsTrans = true;
                isTrans = true;
            }
            

            if (transHelper.TrasDataTypeList.ContainsKey(CheckVipStored.Tag.ToString()) && CheckVipStored.IsChecked == true)
            {
                transHelper.TrasDataTypeList[CheckVipStored.Tag.ToString()].IsTrans = true;
                isTrans = true;
            }

            // The two radio buttons map directly to the stock and cost options. An unchecked
            // button writes false, so both options are rewritten on every start.
            if (rbIsHead1.IsChecked == true)
            {
                transHelper.UserSettingInfo.IsCreateHQStock = true;
            }
            else
            {
                transHelper.UserSettingInfo.IsCreateHQStock = false;
            }

            if (rbIsHead2.IsChecked == true)
            {
                transHelper.UserSettingInfo.IsCreateHQCost = true;
            }
            else
            {
                transHelper.UserSettingInfo.IsCreateHQCost = false;
            }

            // The generated checkboxes in DataTypePanel set IsTrans both ways: checked gives true
            // and unchecked gives false. Children whose Tag is not a dictionary key are skipped.
            foreach (var checkbox in this.DataTypePanel.Children)
            {
                if (!transHelper.TrasDataTypeList.ContainsKey(((CheckBox)checkbox).Tag.ToString())) continue;
                
                if (checkbox is CheckBox)
                {
                    if (((CheckBox)checkbox).IsChecked == true)
                    {
                        isTrans = true;
                        if (transHelper.TrasDataTypeList.ContainsKey(((CheckBox)checkbox).Tag.ToString()))
                        {
                            transHelper.TrasDataTypeList[((CheckBox)checkbox).Tag.ToString()].IsTrans = true;
                        }
                    }
                    else
                    {
                        if (transHelper.TrasDataTypeList.ContainsKey(((CheckBox)checkbox).Tag.ToString()))
                        {
                            transHelper.TrasDataTypeList[((CheckBox)checkbox).Tag.ToString()].IsTrans = false;
                        }
                    }
                }
            }

            // History items count toward "something selected" only while the master history box is
            // checked. The key mapping below, however, reads each history box on its own, whatever
            // the master state.
            if (chkHistoryTransfer.IsChecked == true)
            {
                foreach (var checkbox in this.TransferHistory.Children)
                {
                    if (checkbox is CheckBox)
                    {
                        if (((CheckBox)checkbox).IsChecked == true)
                        {
                            isTrans = true;
                        }
                    }
                }
            }


            if (transHelper.TrasDataTypeList.ContainsKey("历史分店仓库") && chkBranch.IsChecked == true)
            {
                transHelper.TrasDataTypeList["历史分店仓库"].IsTrans = true;
            }
            if (transHelper.TrasDataTypeList.ContainsKey("历史收银流水") && chkCheckout.IsChecked == true)
            {
                transHelper.TrasDataTypeList["历史收银流水"].IsTrans = true;
            }
            if (transHelper.TrasDataTypeList.ContainsKey("历史销售流水") && chkSale.IsChecked == true)
            {
                transHelper.TrasDataTypeList["历史销售流水"].IsTrans = true;
            }
            if (transHelper.TrasDataTypeList.ContainsKey("历史供应商/客户") && chkSupplier.IsChecked == true)
            {
                transHelper.TrasDataTypeList["历史供应商/客户"].IsTrans = true;
            }
            if (transHelper.TrasDataTypeList.ContainsKey("历史会员储值流水") && chkVipAmount.IsChecked == true)
            {
                transHelper.TrasDataTypeList["历史会员储值流水"].IsTrans = true;
            }
            if (transHelper.TrasDataTypeList.ContainsKey("历史会员积分流水") && chkVipScore.IsChecked == true)
            {
                transHelper.TrasDataTypeList["历史会员积分流水"].IsTrans = true;
            }

            #endregion 按钮选中

            // With nothing selected, the method stops here, before any password prompt or UI
            // change.
            if (!isTrans)
            {
                this.Warning("请选中需要转换的信息！");
                return;
            }


            var checkPassword = new CheckPassword() { Owner = this };
            bool? result = checkPassword.ShowDialog();

            // A cancelled password dialog returns false or null, and both leave the window
            // untouched.
            if (result.HasValue && result.Value)
            {
                // Controls are disabled before the worker starts, so no second start, settings
                // change or close can happen mid-transfer.
                this.SetPageCtrl(true);
                this.txtLog.Text = string.Empty;
                // The table list is derived from the flags and user settings just set, so it must
                // be built after all the selection code above and before the worker reads it.
                transHelper.TrasTableList = TransTableInfo.GetTrasTableList(transHelper.TrasDataTypeList, transHelper.UserSettingInfo);

                TransWorder.RunWorkerAsync();  //***线程调用***
            }
        }

        private void CancleCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!btnCancel.IsEnabled)
                return;
            // Close can only be reached through this command while btnCancel is enabled, so not
            // while a transfer is running.
            this.Close();
        }

        private void DialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The settings dialog opens as soon as the window loads, so databases can be
            // configured before any conversion.
            this.ShowUserSetting();
        }

        #endregion

        #region WorkThreadEvent

        private void TransWorder_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. Any result or message is read afterwards from
            // transHelper.TransResponse, not from the event arguments.
            transHelper.TransData();
        }

        private void TransWorder_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Success and the message come from TransResponse, which TransData fills in. The
            // buttons are enabled again in both cases.
            if (transHelper.TransResponse.Success)
            {

                this.Information("数据已导入完成，详细请查看日志。");
            }
            else
            {
                this.Error("数据导入失败，详细请查看日志！错误信息：" + transHelper.TransResponse.Message);
            }
            SetPageCtrl(false);
        }

        private void TransWorder_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // UserState carries the log text, which is appended as is, so any line breaks must
            // already be in the reported string.
            this.txtLog.Text += e.UserState.ToString();
            // Scrolling every report would be costly with frequent progress calls. Here it scrolls
            // only when at least 5 ms have passed, for example reports at 0, 2 and 6 ms scroll
            // only at 0 and 6.
            if (TimeForScrollToEnd.AddMilliseconds(5) <= DateTime.Now)
            {
                this.txtLog.ScrollToEnd();
                TimeForScrollToEnd = DateTime.Now;
            }
        }

        #endregion

        # region Event_CheckBoxMaster

        /// <summary>
        /// Copies the sender's state to every CheckBox in DataTypePanel except the sender, so a
        /// select-all box placed inside the panel is not toggled back.
        /// </summary>
        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var checkbox in this.DataTypePanel.Children)
            {
                if (checkbox is CheckBox)
                {
                    if (checkbox != sender)
                    {
                        ((CheckBox)checkbox).IsChecked = ((CheckBox)sender).IsChecked;
                    }
                }
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Boxes tagged with the two linked names always share one state: clicking either sets
            // every box in the panel with either tag to the sender's state.
            if (((CheckBox)sender).Tag != null && (((CheckBox)sender).Tag.ToString() == "品牌" || ((CheckBox)sender).Tag.ToString() == "商品"))
            {
                foreach (CheckBox chk in this.DataTypePanel.Children)
                {
                    if (chk.Tag != null && (chk.Tag.ToString() == "品牌" || chk.Tag.ToString() == "商品"))
                    {
                        chk.IsChecked = ((CheckBox)sender).IsChecked; //跟随改变    
                    }
                }
            }

            // Unchecking any box clears the select-all box. Checking one sets it only if no
            // CheckBox in the panel is still unchecked.
            if (((CheckBox)sender).IsChecked == false)
            {
                CheckBaseAll.IsChecked = false;
            }
            else
            {
                bool allChecked = true;
                foreach (var checkbox in this.DataTypePanel.Children)
                {
                    if (!(checkbox is CheckBox))
                        continue;

                    if (((CheckBox)checkbox).IsChecked == false)
                    {
                        allChecked = false;
                    }
                }
                CheckBaseAll.IsChecked = allChecked;
            }
        }

        /// <summary>
        /// Select-all for the six fixed "other" checkboxes. It sets hidden ones too, so a hidden
        /// box can become checked and then be counted by OKCommand.
        /// </summary>
        private void CheckOhterAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBranchPrice.IsChecked = ((CheckBox)sender).IsChecked; 
            CheckStore.IsChecked = ((CheckBox)sender).IsChecked; 
            CheckBasePrice.IsChecked = ((CheckBox)sender).IsChecked;  
            CheckTendVipInfo.IsChecked = ((CheckBox)sender).IsChecked;  
            CheckSaleflowJc.IsChecked = ((CheckBox)sender).IsChecked;
            CheckVipStored.IsChecked = ((CheckBox)sender).IsChecked; 
        }

        private void CheckBoxOhter_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors CheckBox_Click for the fixed group: any uncheck clears CheckOtherAll, and a
            // check sets it only when all six are checked.
            if (((CheckBox)sender).IsChecked == false)
            {
                CheckOtherAll.IsChecked = false;
            }
            else
            {
                bool allChecked = true;

                if (CheckBranchPrice.IsChecked == false) allChecked = false;
                if (CheckStore.IsChecked == false) allChecked = false;
                if (CheckBasePrice.IsChecked == false) allChecked = false;
                if (CheckTendVipInfo.IsChecked == false) allChecked = false;
                if (CheckSaleflowJc.IsChecked == false) allChecked = false;
                if (CheckVipStored.IsChecked == false) allChecked = false;

                CheckOtherAll.IsChecked = allChecked;
            }
        }

        #endregion

        #region Event_Radiobutton
        private void rbIsHead1_Click(object sender, RoutedEventArgs e)
        {
            // Whichever radio button is clicked, both rbIsHead1 and rbIsHead2 take its state, so
            // the stock and cost options read in OKCommand always agree.
            rbIsHead1.IsChecked = ((RadioButton)sender).IsChecked;
            rbIsHead2.IsChecked = ((RadioButton)sender).IsChecked;
        }

        private void rbIsBranch1_Click(object sender, RoutedEventArgs e)
        {
            // Same pairing as above for the two branch radio buttons.
            rbIsBranch1.IsChecked = ((RadioButton)sender).IsChecked;
            rbIsBranch2.IsChecked = ((RadioButton)sender).IsChecked;
        }
        #endregion
        #region Function
        private void Init()
        {
            // The TransHelper must exist before SetDataTypeList and before any command handler
            // runs, since all of them dereference it.
            transHelper = new TransHelper();
            transHelper.transPage = this;
            this.ViewModel = new DatabaseConfigModel();

            TransWorder = new System.ComponentModel.BackgroundWorker();
            // Must be true, otherwise reporting progress from the worker throws and no log text
            // arrives.
            TransWorder.WorkerReportsProgress = true;
            TransWorder.DoWork += TransWorder_DoWork;
            TransWorder.ProgressChanged += TransWorder_ProgressChanged;
            TransWorder.RunWorkerCompleted += TransWorder_RunWorkerCompleted;

            this.SetDataTypeList();

            var globleConfig = Singleton<Config>.Instance;
            // The history-transfer panel is shown only when the global config allows it. Otherwise
            // its visibility stays as the markup defines it.
            if (globleConfig.EnableHistoryDataTransfer)
            {
                TransferHistory.Visibility = Visibility.Visible;
            }

            this.btnOK.Focus();

        }
        private void ShowUserSetting()
        {
            // The empty default means that a first confirmed settings dialog with a source
            // configured always counts as a version change and rebuilds the list.
            SelectSourceVersion = string.Empty;
            if (transHelper.UserSettingInfo != null && transHelper.UserSettingInfo.SourceDB != null)
            {
                SelectSourceVersion = transHelper.UserSettingInfo.SourceDB.VersionName;
            }

            var dialog = new UserSettingPage(this.transHelper) { Owner = this };
            bool? result = dialog.ShowDialog();

            // The panel is rebuilt only when the dialog was confirmed and the source version name
            // differs from the one captured above. Changing only the target leaves the current
            // checkboxes untouched.
            if (result.HasValue && result.Value && !this.SelectSourceVersion.Equals(transHelper.UserSettingInfo.SourceDB.VersionName))
            {
                this.SetDataTypeList();
            }
        }
        /// <summary>
        /// 初始化转换项
        /// </summary>
        private void SetDataTypeList()
        {
            double FontSize = 12;
            // The data types depend on the selected source, so they are fetched again on each
            // rebuild. With no dictionary, the static list from DataType.GetTrasList(null) is
            // shown instead, and the visibility block below is skipped.
            transHelper.SetDataTypeList();
            List<DataType> list = new List<DataType>();
            if (transHelper.TrasDataTypeList == null)
            {
                list = DataType.GetTrasList(null).Values.ToList();
            }
            else
            {
                list = transHelper.TrasDataTypeList.Values.ToList();
            }
            DataTypePanel.Children.Clear();
            // The select-all box starts checked on every rebuild, whatever the IsTrans values of
            // the generated boxes are.
            CheckBaseAll.IsChecked = true;
            int padding = 0;

            foreach (DataType dataType in list)
            {
                if (!dataType.IsShow)
                {
                    continue;
                }

                // These names never get a generated checkbox. Several are handled by the fixed
                // checkboxes whose visibility is set below, and the history ones are set by name
                // in OKCommand.
                if (dataType.Name == "门店价格" || dataType.Name == "库存" || dataType.Name == "成本价" || dataType.Name == "项目储值" || dataType.Name == "寄存" || dataType.Name == "历史分店仓库" || dataType.Name == "历史供应商/客户" || dataType.Name == "历史销售流水" || dataType.Name == "历史收银流水" || dataType.Name == "历史会员积分流水" || dataType.Name == "历史会员储值流水" || dataType.Name == "会员计次")
                {
                    continue;
                }

                // Pads short names so the boxes line up. For a two-character name, padding is 6,
                // so PadRight adds four spaces. A name of four or more characters stays unchanged,
                // and one longer than eight gives a negative width, which PadRight rejects with an
                // exception.
                padding = 8 - dataType.Name.Length; 
               
                // Tag keeps the unpadded name, because OKCommand and CheckBox_Click use the Tag,
                // not the padded Content, as the dictionary key.
                CheckBox checkBox = new CheckBox() { Content = dataType.Name.PadRight(padding, ' '), Tag = dataType.Name, IsChecked = dataType.IsTrans, Margin = new Thickness(5, 2, 10, 2) };

                checkBox.Click += new RoutedEventHandler(CheckBox_Click);
                checkBox.FontSize = FontSize;
                DataTypePanel.Children.Add(checkBox);
            }

            if (transHelper.TrasDataTypeList != null)
            {

                // Each fixed checkbox is shown only when its data type exists for the current
                // source. Hidden keeps its layout space, so the row does not shift.
                if (transHelper.TrasDataTypeList.ContainsKey("项目储值"))
                {
                    CheckTendVipInfo.Visibility = Visibility.Visible;
                }
                else
                {
                    CheckTendVipInfo.Visibility = Visibility.Hidden;
                }

                if (transHelper.TrasDataTypeList.ContainsKey("寄存"))
                {
                    CheckSaleflowJc.Visibility = Visibility.Visible;
                }
                else
                {
                    CheckSaleflowJc.Visibility = Visibility.Hidden;
                }

                if (transHelper.TrasDataTypeList.ContainsKey("会员计次"))
                {
                    CheckVipStored.Visibility = Visibility.Visible;
                }
                else
                {
                    CheckVipStored.Visibility = Visibility.Hidden;
                }

                // The branch-price label depends on whether the source version name contains this
                // marker. The other label says that branch prices become unapproved
                // price-adjustment orders.
                if (transHelper.UserSettingInfo.SourceDB.VersionName.Contains("eShop4"))
                {
                    CheckBranchPrice.Content = "分店价格";
                }
                else
                {
                    CheckBranchPrice.Content = "分店价格(按分店生成未审核的调价单)";
                }

            }
        }

        /// <summary>
        ///检查数据转换的配置参数
        /// </summary>
        /// <returns></returns>
        private bool CheckDBSetting()
        {
            // Both source and target must exist and report DBInitSuccess. A configured but failed
            // connection on either side counts as not set.
            if (transHelper.UserSettingInfo == null || transHelper.UserSettingInfo.SourceDB == null || !transHelper.UserSettingInfo.SourceDB.DBInitSuccess 
                || transHelper.UserSettingInfo.TargetDB == null || !transHelper.UserSettingInfo.TargetDB.DBInitSuccess)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 设置界面上的按钮是否可用
        /// </summary>
        /// <param name="isTrans"></param>
        private void SetPageCtrl(bool isTrans)
        {
            // The same switch is used for start (true) and completion (false). Because every
            // command handler checks its button's IsEnabled, this also blocks the keyboard
            // commands.
            if (isTrans)
            {
                btnUserSetting.IsEnabled = false;
                btnOK.IsEnabled = false;
                btnRestoreDB.IsEnabled = false;
                btnCancel.IsEnabled = false;
                btnOK.Content = "正在转换(S)";
            }
            else
            {
                btnUserSetting.IsEnabled = true;
                btnOK.IsEnabled = true;
                btnRestoreDB.IsEnabled = true;
                btnCancel.IsEnabled = true;
                btnOK.Content = "开始转换(S)";
            }
        }

        #endregion

        #region Event_CheckBox_Enable
        private void chkHistoryTransfer_Click(object sender, RoutedEventArgs e)
        {
            // The master history box copies its state to all six history item boxes. OKCommand
            // then maps each checked item to its dictionary key.
            chkBranch.IsChecked = chkHistoryTransfer.IsChecked;
            chkSupplier.IsChecked = chkHistoryTransfer.IsChecked;
            chkSale.IsChecked = chkHistoryTransfer.IsChecked;
            chkCheckout.IsChecked = chkHistoryTransfer.IsChecked;
            chkVipScore.IsChecked = chkHistoryTransfer.IsChecked;
            chkVipAmount.IsChecked = chkHistoryTransfer.IsChecked;
        }
        #endregion
    }
}
