/*
 * Builds the right-click menu for a GameBox and turns each pick into a page load or an about box.
 * The constructor stores the box, creates a ContextMenu, hands it to gameBox.menu, and then adds
 * four items that share one click handler. The handler chooses the action by the clicked item's
 * header text, so each header must match its case label exactly.
 */
using MinGame.core.utils;
using System;
using System.Windows.Controls;

namespace MinGame.core.gbox
{
    class BoxMenu
    {
        private GameBox gameBox;
        
        public BoxMenu(GameBox gameBox) 
        {
            this.gameBox = gameBox;
            ContextMenu contextMenu = new ContextMenu();
            // The same menu object is stored before items are added, so the items added below
            // still show in gameBox.menu.
            gameBox.menu = contextMenu;

            MenuItem menuItem1 = new MenuItem();
            menuItem1.Header = "加载4399";
            menuItem1.Click += MenuItem_Click;
            contextMenu.Items.Add(menuItem1);

            MenuItem menuItem2 = new MenuItem();
            menuItem2.Header = "加载baidu";
            menuItem2.Click += MenuItem_Click;
            contextMenu.Items.Add(menuItem2);

            MenuItem menuItem3 = new MenuItem();
            menuItem3.Header = "加载gamebox";
            menuItem3.Click += MenuItem_Click;
            contextMenu.Items.Add(menuItem3);

            MenuItem menuItem4 = new MenuItem();
            menuItem4.Header = "关于";
            menuItem4.Click += MenuItem_Click;
            contextMenu.Items.Add(menuItem4);
        }

        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            // The header text selects the action, and a header with no matching case does nothing.
            switch (menuItem.Header.ToString())
            {
                case "加载4399":
                    gameBox.reloadWeb(MgoConfig.URL_4399);
                    break;
                case "加载baidu":
                    gameBox.reloadWeb(MgoConfig.URL_BAIDU);
                    break;
                case "加载gamebox":
                    // Ticks are 100 ns units, so dividing by 1e9 gives a count that steps about
                    // every 100 seconds. For example, 638,400,000,123,456,789 ticks gives key
                    // 638400000, and the URL stays the same within one such window.
                    gameBox.reloadWeb(MgoConfig.URL_LOCALTEST + "?key=" + Math.Round(DateTime.Now.Ticks / 1000000000.0, 0).ToString());
                    break;
                case "关于":
                    showAbout();
                    break;

            }


          

        }

        private void showAbout()
        {
            System.Windows.MessageBox.Show("MinGame " + MgoConfig.VERSION, "关于");
        }
    }
}
