/*
 * Shows a fixed-size alert window in the middle of the screen. When its label is clicked, the
 * WebView2 download page opens through the shell.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MinGame.core.gbox
{
    /// <summary>
    /// EnvAlert.xaml 的交互逻辑
    /// </summary>
    public partial class EnvAlert : Window
    {
        public EnvAlert()
        {
            InitializeComponent();
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Title = "异常提示";
        }
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // UseShellExecute lets the shell open the URL in the default handler instead of
            // starting it as a program.
            Process.Start(new ProcessStartInfo("https://developer.microsoft.com/en-us/microsoft-edge/webview2") { UseShellExecute = true });
        }
    }
}
