using System.Collections.Generic;
using DataConverter.Core.Model;

namespace EVMETOR.DataConverter.ViewModels
{
    /// <summary>
    /// 数据库设置界面的数据
    /// </summary>
    public class DatabaseConfigModel
    {
        public DatabaseConfigModel()
        {
            this.Versions = DataType.GetVersionList();
            this.VersionName = this.Versions[0];
        }

        /// <summary>
        /// 源系统版本列表
        /// </summary>
        public List<string> Versions { get; }

        /// <summary>
        /// 源系统版本
        /// </summary>
        public string VersionName { get; set; }

        /// <summary>
        /// 源服务器
        /// </summary>
        public string SourceServer { get; set; }

        /// <summary>
        /// 源数据库
        /// </summary>
        public string SourceDatabase { get; set; }

        /// <summary>
        /// 源用户名
        /// </summary>
        public string SourceUser { get; set; }

        /// <summary>
        /// 目标服务器
        /// </summary>
        public string TargetServer { get; set; }

        /// <summary>
        /// 目标数据库
        /// </summary>
        public string TargetDatabase { get; set; }

        /// <summary>
        /// 目标用户名
        /// </summary>
        public string TargetUser { get; set; }
    }
}
