using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;

namespace Messenger.Commons
{
    /// <summary>
    /// Static front for log4net. The first use configures one rolling log file,
    /// %LOCALAPPDATA%\Messenger\Logs\Messenger.log (1 MB per file, 5 old files kept).
    /// With args the message is a format string, e.g. Debug("[{0}] {1}", name, text). Without args
    /// it is logged as it is, so text holding braces (JSON) is safe. An Exception as the message
    /// logs its Message together with the exception and its stack trace.
    /// </summary>
    public static class Logger
    {
        private static readonly ILog Log;

        /// <summary>
        /// The log file; the server may ask for it (MsgFileTransfer.UploadLog).
        /// </summary>
        public static readonly string LogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Messenger", "Logs", "Messenger.log");

        static Logger()
        {

            PatternLayout layout = new PatternLayout("%date [%thread] %-5level - %message%newline%exception");
            layout.ActivateOptions();

            RollingFileAppender appender = new RollingFileAppender
            {
                File = LogFilePath,
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaximumFileSize = "1MB",
                MaxSizeRollBackups = 5,
                StaticLogFileName = true,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();

            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Logger).Assembly), appender);
            Log = LogManager.GetLogger(typeof(Logger).Assembly, "Messenger");
        }

        public static void Debug(object message, params object[] args)
        {
            if (message is Exception exception)
            {
                Log.Debug(exception.Message, exception);
            }
            else
            {
                Log.Debug(Format(message, args));
            }
        }

        public static void Info(object message, params object[] args)
        {
            if (message is Exception exception)
            {
                Log.Info(exception.Message, exception);
            }
            else
            {
                Log.Info(Format(message, args));
            }
        }

        public static void Error(object message, params object[] args)
        {
            if (message is Exception exception)
            {
                Log.Error(exception.Message, exception);
            }
            else
            {
                Log.Error(Format(message, args));
            }
        }

        private static object Format(object message, object[] args)
        {
            if (args == null || args.Length == 0 || message == null)
            {
                return message;
            }

            return string.Format(message.ToString(), args);
        }
    }
}
