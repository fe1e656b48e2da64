using System.Windows;

namespace 边缘网关lite版配置工具
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
    }
}
