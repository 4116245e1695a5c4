namespace DataConverter.Core.Model
{
    /// <summary>
    /// 转换的设置：源库、目标库及库存、成本价的生成方式
    /// </summary>
    public class UserSettingInfo
    {
        /// <summary>
        /// 源数据库
        /// </summary>
        public DBInfo SourceDB { get; set; }

        /// <summary>
        /// 目标数据库
        /// </summary>
        public DBInfo TargetDB { get; set; }

        /// <summary>
        /// 是否生成总部库存
        /// </summary>
        public bool IsCreateHQStock { get; set; }

        /// <summary>
        /// 是否生成总部成本价
        /// </summary>
        public bool IsCreateHQCost { get; set; }
    }
}
