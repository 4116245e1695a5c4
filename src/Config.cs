using System.Configuration;

namespace EVMETOR.DataConverter.Properties
{
    /// <summary>
    /// 程序配置，读自 App.config 的 appSettings
    /// </summary>
    public class Config
    {
        /// <summary>
        /// 是否显示历史数据转换
        /// </summary>
        public bool EnableHistoryDataTransfer { get; } = bool.TryParse(ConfigurationManager.AppSettings["EnableHistoryDataTransfer"], out bool enable) && enable;

        /// <summary>
        /// 开始转换前要输入的密码
        /// </summary>
        public string Password { get; } = ConfigurationManager.AppSettings["Password"];
    }
}
