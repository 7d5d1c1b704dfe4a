/*
 * Prints console log lines that start with the current local time and an [info] or [debug] tag.
 */
namespace MinGame.core.utils
{
    class BugTrace
    {
        static public void info(string msg) {
            System.Console.WriteLine(System.DateTime.Now.ToString() + " [info] ---> " + msg);
        }

         static public void debug(string msg)
        {
            System.Console.WriteLine(System.DateTime.Now.ToString() + " [debug] ---> " + msg);
        }
    }
}
