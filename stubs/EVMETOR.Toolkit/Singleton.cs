// 替代品：代替厂商工具包（无法获得）中的单例。
namespace EVMETOR.Core
{
    /// <summary>
    /// 只创建一次的实例
    /// </summary>
    public static class Singleton<T> where T : new()
    {
        /// <summary>
        /// 唯一实例
        /// </summary>
        public static T Instance { get; } = new T();
    }
}
