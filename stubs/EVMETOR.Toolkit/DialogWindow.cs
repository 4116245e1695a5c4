// 替代品：代替厂商工具包（无法获得）中的对话框基类。
using System.Windows;

namespace EVMETOR.Toolkit.Windows
{
    /// <summary>
    /// 所有对话框的基类
    /// </summary>
    public class DialogWindow : Window
    {
    }
}
