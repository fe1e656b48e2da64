/*
 * Code-behind for a short-lived window that closes itself two seconds after loading and gives
 * focus back to its owner.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace 边缘网关lite版配置工具
{
    /// <summary>
    /// Info.xaml 的交互逻辑
    /// </summary>
    public partial class Info : Window
    {
        public Info()
        {
            InitializeComponent();
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Delay(2000);
            this.Close();
            // Owner must be set before the window is shown, because it is dereferenced here.
            this.Owner.Activate();
        }
    }
}
