/*
 * Reads the conversion items for a source-system version from the TransConfig.xml resource
 * embedded in the assembly, which is loaded once into a static field. A DataType element or Table
 * child that carries a Version attribute is kept only for that version; one without the attribute
 * belongs to every version. Each call builds new DataType objects, so changing IsTrans on a
 * returned item does not affect later calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace DataConverter.Core.Model
{
    /// <summary>
    /// 转换项
    /// </summary>
    public class DataType
    {
        private static readonly XElement TransConfig = XElement.Load(typeof(DataType).Assembly.GetManifestResourceStream("DataConverter.Core.TransConfig.xml"));

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 是否显示
        /// </summary>
        public bool IsShow { get; set; } = true;

        /// <summary>
        /// 是否转换
        /// </summary>
        public bool IsTrans { get; set; }

        /// <summary>
        /// 转换到的表
        /// </summary>
        public List<TransTableInfo> Tables { get; set; }

        /// <summary>
        /// 取源系统版本的转换项，版本为空时取第一个版本的
        /// </summary>
        public static Dictionary<string, DataType> GetTrasList(string versionName)
        {
            // Only null falls back to the first Version element. An empty string does not, and
            // then only items without a Version attribute match.
            versionName = versionName ?? GetVersionList()[0];
            var list = new Dictionary<string, DataType>();
            foreach (XElement element in TransConfig.Elements("DataType").Where(e => InVersion(e, versionName)))
            {
                string name = (string)element.Attribute("Name");
                // Add throws when two matching DataType elements share a Name. The (bool) cast of
                // IsTrans throws if that attribute is missing, while a missing IsHQ becomes null.
                list.Add(name, new DataType
                {
                    Name = name,
                    IsTrans = (bool)element.Attribute("IsTrans"),
                    Tables = element.Elements("Table").Where(e => InVersion(e, versionName)).Select(e => new TransTableInfo
                    {
                        DataTypeName = name,
                        TableName = (string)e.Attribute("Name"),
                        Sql = (string)e.Attribute("Sql"),
                        IsHQ = (bool?)e.Attribute("IsHQ")
                    }).ToList()
                });
            }
            return list;
        }

        /// <summary>
        /// 取源系统版本列表
        /// </summary>
        public static List<string> GetVersionList()
        {
            return TransConfig.Elements("Version").Select(e => (string)e.Attribute("Name")).ToList();
        }

        /// <summary>
        /// For example, Version="eShop4" matches only the name "eShop4", while an element with no
        /// Version attribute matches any name.
        /// </summary>
        private static bool InVersion(XElement element, string versionName)
        {
            string version = (string)element.Attribute("Version");
            return version == null || version == versionName;
        }
    }
}
