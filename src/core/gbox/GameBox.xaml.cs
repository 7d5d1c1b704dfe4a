/*
 * Hosts a fixed-size window that shows the software-center page in an embedded WebView2 browser,
 * and acts on commands that the page sends as JSON messages. After the browser is ready, the page
 * can ask whether software is installed or what version it has, uninstall it, start it, open the
 * download dialog, or open a popup window; query results go back by calling the page's cli2web
 * function. Download progress and completion are logged, and on completion the user is asked
 * whether to open the file. A static instance and a static navigation counter are shared with the
 * static callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MinGame.core.pc;
using MinGame.core.utils;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;

namespace MinGame.core.gbox
{
    public partial class GameBox : Window
    {
        /// <summary>
        /// Null until initWeb has added it; the CoreWebView2 calls in the handlers below depend on
        /// that setup having finished.
        /// </summary>
        public WebView2 webView;
        private CoreWebView2DownloadOperation _downloadOperation;
        public ContextMenu menu;
        /// <summary>
        /// The constructor sets this field, so it always refers to the most recently built window,
        /// not only to one made through getInstance.
        /// </summary>
        public static GameBox instance;
        /// <summary>
        /// Static, so it counts navigation completions for the whole process; only the first one
        /// runs the first-launch branch.
        /// </summary>
        private static int STEP = 0;

        public static GameBox getInstance()
        {
            if (instance == null)
            {
                instance = new GameBox();
            }
            return instance;
        }

        /// <summary>
        /// Holds the one popup opened by the page; opening another closes this one first.
        /// </summary>
        private PopWindow popWindow = null;
        public GameBox()
        {
            instance = this;

            InitializeComponent();
            this.ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Width = 1290;
            this.Height = 750;

            // initWeb is not awaited, so this catch only sees exceptions thrown before its first
            // await; later failures go to initWeb's own catch.
            try
            {
                if (MgoConfig.DEBUG)
                {
                    Title = "Mgo Test";
                }
                else
                {
                    // In release builds the log label is detached, so mgoLog text is not shown
                    // until onlineLog puts the label back.
                    topContent.Children.Remove(txtLog);
                }

                new BoxMenu(this);

                initWeb();
                test4mgo();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Re-adds the log label when it was removed in release mode, so initialization errors are
        /// visible in every build.
        /// </summary>
        private void onlineLog(string txt)
        {
            if (!topContent.Children.Contains(txtLog))
            {
                topContent.Children.Add(txtLog);
            }
            txtLog.Content = txt;
        }

        private void mgoLog(string txt)
        {
            txtLog.Content = txt;
        }

        /// <summary>
        /// The cache folder must exist and the WebView2 core must be created with it before events
        /// are attached or navigation starts, because CoreWebView2 is null until
        /// EnsureCoreWebView2Async completes.
        /// </summary>
        private async Task<string> initWeb()
        {
            try
            {
                //设置缓存目录
                MgoConfig.WEB_CACHE_DIR = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\WV2GameBox";
                if (!Directory.Exists(MgoConfig.WEB_CACHE_DIR))
                {
                    Directory.CreateDirectory(MgoConfig.WEB_CACHE_DIR);
                }

                webView = new WebView2();
                webContent.Children.Add(webView);

                // PopWindow builds its environment with the same folder, so both windows share
                // cookies and cache.
                var env = await CoreWebView2Environment.CreateAsync(null, MgoConfig.WEB_CACHE_DIR);
                await webView.EnsureCoreWebView2Async(env);
                webView.WebMessageReceived += CoreWebView2_WebMessageReceived;
                webView.CoreWebView2.DownloadStarting += CoreWebView2_DownloadStarting;
                webView.NavigationCompleted += WebView_NavigationCompleted;

                if (!MgoConfig.DEBUG)
                {
                    webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                    webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
                }

                // Ticks count 100 ns units, so dividing by 1e9 and rounding gives a key that
                // changes about every 100 seconds; for example 638,000,000,049,000,000,000 ticks
                // gives 638000000049.
                await reloadWeb(MgoConfig.URL_SOFTCENTER + "?key=" + Math.Round(DateTime.Now.Ticks / 1000000000.0, 0).ToString());
            }
            catch (Exception e)
            {
                onlineLog(" 初始化失败: " + e.Message + "\r\n dir=" + MgoConfig.WEB_CACHE_DIR);
                Console.WriteLine(e.Message);
                // Shows the EnvAlert window after a failed setup.
                this.showWebView2Error();
            }
            return "ok";
        }

        /// <summary>
        /// Navigate returns before the page loads, so this task completes at once; the load's end
        /// is reported through WebView_NavigationCompleted.
        /// </summary>
        public async Task<string> reloadWeb(string url)
        {
            webView.CoreWebView2.Navigate(url);
            return "ok";
        }

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            mgoLog("navigation completed");
            // Passes the client version to the page's detectVersion function after every load; the
            // script's result is not awaited or checked.
            webView.CoreWebView2.ExecuteScriptAsync("detectVersion('" + MgoConfig.VERSION + "')");

            //首次启动统计
            STEP++;
            if (STEP == 1)
            {
                // The tmp folder under the cache directory marks that the first launch has already
                // been reported; it is created only when missing.
                string dir = MgoConfig.WEB_CACHE_DIR + "\\tmp";
                if (!Directory.Exists(dir))
                {
                    // This reload fires NavigationCompleted again, but STEP is then 2, so the
                    // branch does not run twice.
                    reloadWeb(MgoConfig.URL_SOFTCENTER + "?key=" + Math.Round(DateTime.Now.Ticks / 1000000000.0, 0).ToString());
                    Directory.CreateDirectory(dir);

                    string macAddress = SoftMgr.getInstance().getMacAddress();
                    BugTrace.info("mac = " + macAddress);
                    // Reports the first launch with act=3 and the MAC address as key.
                    net.NetTool.getInstance().get(MgoConfig.API_HEAD + "api/scenter/stateinfo?act=3&key=" + macAddress, null);
                }
            }
        }

        /// <summary>
        /// Attaches three progress handlers to each new download; the download itself proceeds with
        /// WebView2's default handling.
        /// </summary>
        private void CoreWebView2_DownloadStarting(object sender, CoreWebView2DownloadStartingEventArgs e)
        {
            CoreWebView2DownloadOperation download = e.DownloadOperation;

            download.BytesReceivedChanged += DownloadOperation_BytesReceivedChanged;
            download.EstimatedEndTimeChanged += DownloadOperation_EstimatedEndTimeChanged;
            download.StateChanged += DownloadOperation_StateChanged;
        }

        private void DownloadOperation_StateChanged(object sender, object e)
        {
            CoreWebView2DownloadOperation download = (CoreWebView2DownloadOperation)sender;
            mgoLog("status = " + download.State.ToString());
            BugTrace.info("status = " + download.State.ToString());
            // The state is matched by its enum name, so only the finished state triggers the act=4
            // report and the prompt; interrupted downloads are only logged.
            if (download.State.ToString().Equals("Completed"))
            {
                mgoLog("download Completed");

                string macAddress = SoftMgr.getInstance().getMacAddress();
                BugTrace.info("mac = " + macAddress);
                net.NetTool.getInstance().get(MgoConfig.API_HEAD + "api/scenter/stateinfo?act=4&key=" + macAddress, null);


                if (MessageBox.Show("下载完成，是否打开 " + download.ResultFilePath + " ？", "下载", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Failure to start the downloaded file is only written to the console.
                        System.Diagnostics.Process.Start(download.ResultFilePath);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
        }

        private void DownloadOperation_EstimatedEndTimeChanged(object sender, object e)
        {
            CoreWebView2DownloadOperation download = (CoreWebView2DownloadOperation)sender;
            mgoLog("use time = " + download.EstimatedEndTime.ToString());
            BugTrace.info("use time = " + download.EstimatedEndTime.ToString());
        }

        private void DownloadOperation_BytesReceivedChanged(object sender, object e)
        {
            CoreWebView2DownloadOperation download = (CoreWebView2DownloadOperation)sender;
            // Runs on every byte-count change, updating the label and the trace log with received
            // and total bytes.
            mgoLog("(" + download.BytesReceived.ToString() + "/" + download.TotalBytesToReceive.ToString() + ")  state=" + download.State.ToString());
            BugTrace.info("(" + download.BytesReceived.ToString() + "/" + download.TotalBytesToReceive.ToString() + ")  state=" + download.State.ToString());
        }

        private void CoreWebView2_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Every message is echoed to the console before parsing.
            Console.WriteLine("--->> " + e.WebMessageAsJson);

            try
            {
                JObject o = JObject.Parse(e.WebMessageAsJson);
                // A message without a numeric cmd makes this cast throw, and the catch below just
                // logs it.
                int cmd = (int)o.GetValue("cmd");
                // Only the client's own pages may uninstall or open installed software.
                bool ownPage = e.Source.StartsWith(MgoConfig.URL_SOFTCENTER) || e.Source.StartsWith(MgoConfig.URL_LOCALTEST + "/");
                // Commands 1, 2, 7, 8 and 9 are accepted from any page source; cmd 3, cmd 6 and
                // unknown values do nothing.
                switch (cmd)
                {
                    case 1:
                        this.softIsInstall(o);
                        break;

                    case 2:
                        this.softVersion(o);
                        break;

                    case 3:
                        break;

                    case 4:
                        if (ownPage) this.softUninstal(o);
                        break;

                    case 5:
                        if (ownPage) this.softOpen(o);
                        break;

                    case 6:
                        break;

                    case 7:
                        this.downloadManager();
                        break;

                    case 8:
                        this.openNewWindow(o);
                        break;

                    case 9:
                        this.openNewWindowMax(o);
                        break;
                }
            }
            catch (Exception e1)
            {
                Console.WriteLine(e1.Message);
            }
        }

        /// <summary>
        /// width and height must be present; a missing value makes the int cast throw, caught in
        /// the message handler.
        /// </summary>
        private void openNewWindow(JObject o)
        {
            string url = (string)o.GetValue("url");
            int width = (int)o.GetValue("width");
            int height = (int)o.GetValue("height");

            if (null == popWindow)
            {
                popWindow = new PopWindow(url, width, height);
                popWindow.Show();
            }
            else
            {
                popWindow.Close();
                popWindow = new PopWindow(url, width, height);
                popWindow.Show();
            }
        }

        /// <summary>
        /// Same replace-the-popup logic as openNewWindow, but always 800 by 600 and started
        /// maximized.
        /// </summary>
        private void openNewWindowMax(JObject o)
        {
            string url = (string)o.GetValue("url");

            if (null == popWindow)
            {
                popWindow = new PopWindow(url, 800, 600, true);
                popWindow.Show();
            }
            else
            {
                popWindow.Close();
                popWindow = new PopWindow(url, 800, 600, true);
                popWindow.Show();
            }
        }

        /// <summary>
        /// The webmsg value is copied back unchanged so the page can match this reply to its
        /// request.
        /// </summary>
        private void softIsInstall(JObject o)
        {
            string sname = (string)o.GetValue("sname");
            string webmsg = (string)o.GetValue("webmsg");
            Console.WriteLine("softIsInstall sname = " + sname);
            Console.WriteLine("softIsInstall webmsg = " + webmsg);

            bool isInstall = SoftMgr.getInstance().isInstall(sname);
            JObject json = new JObject();
            json.Add("cmd", 1);
            json.Add("sname", sname);
            json.Add("isInstall", isInstall);
            json.Add("webmsg", webmsg);
            // JObject's text form is JSON, which the script reads as an object literal argument to
            // cli2web.
            webView.CoreWebView2.ExecuteScriptAsync("cli2web(" + json + ")");
        }

        private void softVersion(JObject o)
        {
            string sname = (string)o.GetValue("sname");
            string webmsg = (string)o.GetValue("webmsg");
            Console.WriteLine("softVersion sname = " + sname);
            Console.WriteLine("softVersion webmsg = " + webmsg);

            // Stays an empty string when no installed item matches, and that empty version is sent
            // back.
            string version = "";
            List<SoftItem> list = SoftMgr.getInstance().allSoftItems();
            foreach (SoftItem item in list)
            {
                // Matches by substring, so the first item whose name contains sname wins; an empty
                // sname matches the first item in the list.
                if (item.name.IndexOf(sname) != -1)
                {
                    version = item.version;
                    break;
                }
            }

            JObject json = new JObject();
            json.Add("cmd", 2);
            json.Add("sname", sname);
            json.Add("version", version);
            json.Add("webmsg", webmsg);
            webView.CoreWebView2.ExecuteScriptAsync("cli2web(" + json + ")");
        }

        /// <summary>
        /// Runs the uninstall command of the first item whose name contains sname; no reply is sent
        /// to the page.
        /// </summary>
        private void softUninstal(JObject o)
        {
            string sname = (string)o.GetValue("sname");
            string webmsg = (string)o.GetValue("webmsg");
            Console.WriteLine("softUninstal sname = " + sname);
            Console.WriteLine("softUninstal webmsg = " + webmsg);
            List<SoftItem> list = SoftMgr.getInstance().allSoftItems();
            foreach (SoftItem item in list)
            {
                if (item.name.IndexOf(sname) != -1)
                {
                    System.Diagnostics.Process.Start(item.unistallPath);
                    break;
                }
            }
        }

        private void softOpen(JObject o)
        {
            string sname = (string)o.GetValue("sname");
            string webmsg = (string)o.GetValue("webmsg");
            Console.WriteLine("softOpen sname = " + sname);
            Console.WriteLine("softOpen webmsg = " + webmsg);

            // Searches only the all-users Start Menu folder for a shortcut named exactly after
            // sname.
            String startMenuFolder = @"C:\ProgramData\Microsoft\Windows\Start Menu\Programs";
            // Cleared first so a path left over from an earlier search is not started when this
            // search finds nothing.
            SoftMgr.startPath = null;
            string softName = string.Format(@"\{0}.lnk", sname);
            Console.WriteLine("softName = " + softName);
            SoftMgr.getInstance().FindLnkFiles(startMenuFolder, softName);
            if (SoftMgr.startPath != null)
            {
                // Starts whatever path SoftMgr.startPath holds after the search.
                System.Diagnostics.Process.Start(SoftMgr.startPath);
            }
        }

        /// <summary>
        /// 打开下载管理
        /// </summary>
        private void downloadManager()
        {
            webView.CoreWebView2.OpenDefaultDownloadDialog();
        }

        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void ButtonMin_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void ButtonMax_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Attaches the shared menu to the clicked button and opens it at once.
        /// </summary>
        private void ButtonSet_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            btn.ContextMenu = menu;
            btn.ContextMenu.IsOpen = true;
        }

        private void test4mgo()
        {
        }

        public delegate void CallbackDelegate(string message);

        /// <summary>
        /// Static so outside code can trigger a reload; getInstance creates a window if none
        /// exists, and the URL gets the same 100-second key as initWeb.
        /// </summary>
        public static void CallbackMethod(string message)
        {
            Console.WriteLine("回调函数收到消息: " + message);
            getInstance().reloadWeb(message + "?key=" + Math.Round(DateTime.Now.Ticks / 1000000000.0, 0).ToString());
        }

        private void showWebView2Error()
        {
            EnvAlert alert = new EnvAlert();
            alert.Show();
        }
    }
}
