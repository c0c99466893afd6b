namespace Firebird
{
    /// <summary>
    /// A logging utility.
    /// </summary>
    public static class DebugLog
    {
        private const string logfile = "log.txt";
        private const bool WRITE_FILE = true;
        private const bool WRITE_CONSOLE = true;

        static DebugLog()
        {
        }

        /// <param name="obj">the string to print</param>
        public static void Write(object obj)
        {
            if (WRITE_CONSOLE)
                System.Console.WriteLine(obj);
            if (WRITE_FILE)
                lock (logfile)
                    System.IO.File.AppendAllText(logfile, obj + System.Environment.NewLine);
        }

        /// <param name="str">the string to print before the line separator</param>
        public static void WriteLine(string str)
        {
            Write(str);
        }
    }
}
