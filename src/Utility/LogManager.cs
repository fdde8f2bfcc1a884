using System;
using System.IO;

namespace BELVEVEX.Utility
{
    /// <summary>
    /// Hands out the named loggers, each writing to data\log\(name).log.
    /// </summary>
    public static class LogManager
    {
        #region constant fields

        private readonly static String assemblyPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        private readonly static String logPath = assemblyPath + "..\\data\\log\\";

        #endregion

        /// <summary>
        /// Returns the logger of that name.
        /// </summary>
        public static Logger GetLogger(String name)
        {
            return new Logger(name);
        }

        /// <summary>
        /// Appends lines to the log file of its name.
        /// </summary>
        public class Logger
        {
            private readonly String name;

            internal Logger(String name)
            {
                this.name = name;
            }

            /// <summary>
            /// Appends one line: date and time, ERROR, the formatted message.
            /// </summary>
            public void Error(String format, params Object[] args)
            {
                Directory.CreateDirectory(logPath);
                File.AppendAllText(logPath + name + ".log", String.Format("{0:yyyy-MM-dd HH:mm:ss} ERROR {1}{2}", DateTime.Now, String.Format(format, args), Environment.NewLine));
            }
        }
    }
}
