/*
 * Opens a separate window of the requested size, or maximized, that shows one URL in its own
 * WebView2, built on the main window's cache folder.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace MinGame.core.gbox
{
    internal class PopWindow : Window
    {
        private WebView2 webView;
        private string url;
        public PopWindow(string url, int width, int height, bool isMax=false)
        {
            Title = "";
            this.Width = width;
            this.Height = height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.url = url;
            if (isMax)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }

            // Not awaited, so the window shows before the browser is ready, and the page loads
            // once setup finishes.
            this.initWeb();
        }

        private async Task<string> initWeb()
        {
            webView = new WebView2();
            this.AddChild(webView);

            var env = await CoreWebView2Environment.CreateAsync(null, MgoConfig.WEB_CACHE_DIR);
            await webView.EnsureCoreWebView2Async(env);

            webView.CoreWebView2.Navigate(this.url);

            return "ok";
        }
    }
}
