// 替代品：代替厂商工具包（无法获得）中窗口的消息框扩展方法。
using System.Windows;

namespace EVMETOR.Toolkit
{
    /// <summary>
    /// 以窗口为所有者、窗口标题为标题显示消息框
    /// </summary>
    public static class WindowMessageExtensions
    {
        /// <summary>
        /// 警告
        /// </summary>
        public static void Warning(this Window window, string message)
        {
            Show(window, message, MessageBoxImage.Warning);
        }

        /// <summary>
        /// 提示
        /// </summary>
        public static void Information(this Window window, string message)
        {
            Show(window, message, MessageBoxImage.Information);
        }

        /// <summary>
        /// 错误
        /// </summary>
        public static void Error(this Window window, string message)
        {
            Show(window, message, MessageBoxImage.Error);
        }

        private static void Show(Window window, string message, MessageBoxImage image)
        {
            MessageBox.Show(window, message, window.Title, MessageBoxButton.OK, image);
        }
    }
}
