/*
 * Wraps a single log4net logger named "Logger" behind static methods for each log level. Before
 * calling log4net, each method checks a flag cached once, the first time the class is used, and
 * adds a timestamp. Except for WriteLine, each method also adds the file and method name of its
 * caller, found by walking the stack. SpecialFolderPatternConverter lets a log4net pattern write
 * the path of a system special folder.
 */
using System;
using System.Diagnostics;
using SpaceGame.Utils;
using System.IO;
using log4net;
using log4net.Util;

// log4net reads its settings, the log file in the install directory, before the first logger.
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config")]

namespace SpaceGame
{
    static class Logger
    {
        private static ILog log = LogManager.GetLogger("Logger");
        /// <summary>
        /// These flags are read once during type initialization, so later changes to log4net levels
        /// do not change which messages are sent.
        /// </summary>
        private static readonly bool isDebugEnabled = log.IsDebugEnabled;
        private static readonly bool isInfoEnabled = log.IsInfoEnabled;
        private static readonly bool isErrorEnabled = log.IsErrorEnabled;
        private static readonly bool isWarnEnabled = log.IsWarnEnabled;
        private static readonly bool isFatalEnabled = log.IsFatalEnabled;

        /// <summary>
        /// Logs at debug level with only the long time string, without the caller details that
        /// Debug adds.
        /// </summary>
        public static void WriteLine(string messsage)
        {
            if (isDebugEnabled)
                log.Debug("[" + DateTime.Now.ToLongTimeString() + "] " + messsage);
        }

        public static void Debug(string message)
        {
            if (isDebugEnabled)
                log.Debug("[" + DateTime.Now.ToString() + "] " + ExtractInfo(message));
        }

        public static void Info(string message)
        {
            if (isInfoEnabled)
                log.Info("[" + DateTime.Now.ToString() + "] " + ExtractInfo(message));
        }

        public static void Warn(string message)
        {
            if (isWarnEnabled)
                log.Warn("[" + DateTime.Now.ToString() + "] " + ExtractInfo(message));
        }

        public static void Error(string message, Exception e)
        {
            if (isErrorEnabled)
                log.Error("[" + DateTime.Now.ToString() + "] " + ExtractInfo(message), e);
        }

        public static void Error(string message)
        {
            if (isErrorEnabled)
                log.Error("[" + DateTime.Now.ToString() + "] " + ExtractInfo(message));
        }

        private static string ExtractInfo(string message)
        {
            // Frame 2 skips ExtractInfo and the public Logger method, giving the method that
            // called Logger; it depends on both frames being real, non-inlined calls.
            StackFrame frame = new StackFrame(2, true);
            string method = frame.GetMethod().Name;
            // Without debug symbols, the frame has no file name and Path.GetFileName passes null
            // through, so the concatenation leaves that field empty.
            string file = Path.GetFileName(frame.GetFileName());

            return "File:" + file + " - " + "Method:" + method + " - " + message;
        }
    }

    public class SpecialFolderPatternConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            // The pattern option is parsed case-insensitively as a SpecialFolder name, e.g.
            // "applicationdata", and an unknown name makes Enum.Parse throw.
            Environment.SpecialFolder folder = (Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), Option, true);
            writer.Write(Environment.GetFolderPath(folder));
        }
    }
}
