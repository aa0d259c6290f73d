/*
 * A plain file log: each entry is one line with its time and level, appended to a file per day
 * (yyyyMMdd.log) in the Logs folder under the program's application data directory. Writing
 * never throws; a failed write goes to the standard error stream instead.
 */
using System;
using System.IO;
using System.Text;

namespace Garveno.Client
{
    public enum LogLevel
    {
        Information,
        Error,
    }

    public interface ILog
    {
        void Write(LogLevel level, string message, Exception exception = null);
    }

    public class Log : ILog
    {
        public static ILog Default { get; } = new Log();

        private readonly object syncRoot = new object();

        /// <summary>
        /// The folder is taken on each write, so a later change of the application name moves the log.
        /// </summary>
        public string Directory => Path.Combine(ClientProgram.Current.AppDataDirectory, "Logs");

        public void Write(LogLevel level, string message, Exception exception = null)
        {
            var line = new StringBuilder();
            line.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            if (exception != null)
            {
                line.AppendLine().Append(exception.GetFullMessage()).AppendLine().Append(exception.StackTrace);
            }
            try
            {
                lock (this.syncRoot)
                {
                    System.IO.Directory.CreateDirectory(this.Directory);
                    File.AppendAllText(Path.Combine(this.Directory, DateTime.Today.ToString("yyyyMMdd") + ".log"),
                        line.AppendLine().ToString(), Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(line + " (log write failed: " + ex.Message + ")");
            }
        }
    }

    public static class ILogExtensions
    {
        public static void Information(this ILog log, string message) => log.Write(LogLevel.Information, message);

        public static void Error(this ILog log, string message) => log.Write(LogLevel.Error, message);

        public static void Exception(this ILog log, Exception exception, string message = null)
            => log.Write(LogLevel.Error, message ?? exception?.Message, exception);
    }
}
