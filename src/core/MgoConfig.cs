/*
 * Holds static, writable settings read from other classes: a debug switch, the version shown in
 * the about box, an empty cache directory, and base URLs and an API address.
 */
namespace MinGame.core
{
    public class MgoConfig 
    {
        public static bool DEBUG = true;

        
        public static string VERSION = "1.0.1";

        public static string WEB_CACHE_DIR = ""; 

        public static string URL_GAMEBOX = "https://client.gamehost.example/";

        public static string URL_4399 = "https://www.4399.com/";

        public static string URL_CAISHEN8 = "https://www.caishen8.net/";

        public static string URL_BAIDU = "https://www.baidu.com/";

        public static string URL_SOFTCENTER = "https://xyx.softhost.example/";

        public static string URL_LOCALTEST = "http://box.gamehost.example";


        public static string API_HEAD = "http://ht.softhost.example/";






    }
}
