/*
 * Wraps log4net in a static class that writes messages and exceptions at one of five levels
 * through a shared ILog kept in a static field. The assembly attribute and ReloadConfiguration
 * both load settings from the same config file name. The static constructor binds the shared
 * logger to "DefaultLogger", and setting LoggerName swaps in another named logger. Several
 * overloads first point a named FileAppender at a new file and reactivate it, then write the
 * message, so later output from that logger also goes to the new file.
 */
using System;
using System.IO;

using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using log4net.Repository.Hierarchy;

[assembly: XmlConfigurator(ConfigFile = "Logging.dll.log4net", Watch = true)]

namespace Logging
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal,
        /// <summary>
        /// Off has no case in the level switches below, so a message passed with Off is dropped
        /// without writing anything.
        /// </summary>
        Off
    }

    public static class LogMgr
    {
        private static ILog _logger;
        private static string _loggerName;
        public static string LoggerName
        {
            get { return _loggerName; }
            set
            {
                // Null, empty or unchanged names are ignored; only a new non-empty name fetches a
                // logger, which then serves every call that uses the shared logger.
                if (_loggerName != value && !string.IsNullOrEmpty(value))
                {
                    _loggerName = value;
                    _logger = LogManager.GetLogger(value);
                }
            }
        }

        static LogMgr()
        {
            // _loggerName has no initializer, so it is null here and the default logger is always
            // bound first.
            if (string.IsNullOrEmpty(LoggerName))
                _logger = LogManager.GetLogger("DefaultLogger");
        }

        public static LogLevel ConfigLevel
        {
            get
            {
                // Checks run from most to least verbose, so the lowest enabled level wins; with a
                // WARN threshold, Debug and Info are disabled and Warning is returned.
                if (_logger.IsDebugEnabled) return LogLevel.Debug;
                if (_logger.IsInfoEnabled) return LogLevel.Info;
                if (_logger.IsWarnEnabled) return LogLevel.Warning;
                if (_logger.IsErrorEnabled) return LogLevel.Error;
                if (_logger.IsFatalEnabled) return LogLevel.Fatal;
                // When no level is enabled, such as a log4net OFF threshold, this still reports
                // Fatal and never Off.
                return LogLevel.Fatal;
            }
        }

        private static void LogMsgToLogger(ILog logger, object obj, LogLevel level)
        {
            // A null logger makes this a no-op rather than an error.
            if (logger == null)
                return;

            switch (level)
            {
                case LogLevel.Debug: logger.Debug(obj); break;
                case LogLevel.Info: logger.Info(obj); break;
                case LogLevel.Warning: logger.Warn(obj); break;
                case LogLevel.Error: logger.Error(obj); break;
                case LogLevel.Fatal: logger.Fatal(obj); break;
            }
        }
        #region Log相关
        public static void LogException(Exception ex)
        {
            LogException(ex, LogLevel.Error, "");
        }

        public static void LogException(Exception ex, LogLevel level)
        {
            LogException(ex, level, "");
        }

        public static void LogException(Exception ex, object message)
        {
            LogException(ex, LogLevel.Error, message);
        }

        /// <summary>
        /// The shorter overloads default to the Error level and an empty message; log4net writes
        /// the exception after the message.
        /// </summary>
        public static void LogException(Exception ex, LogLevel level, object message)
        {
            switch (level)
            {
                case LogLevel.Debug: _logger.Debug(message, ex); break;
                case LogLevel.Info: _logger.Info(message, ex); break;
                case LogLevel.Warning: _logger.Warn(message, ex); break;
                case LogLevel.Error: _logger.Error(message, ex); break;
                case LogLevel.Fatal: _logger.Fatal(message, ex); break;
            }
        }

        /// <summary>
        /// 输出提示信息
        /// </summary>
        public static void LogMessage(object message, LogLevel level)
        {
            LogMsgToLogger(_logger, message, level);
        }

        public static void LogMessage(object message)
        {
            LogMsgToLogger(_logger, message, LogLevel.Info);
        }

        public static void LogWarning(object message)
        {
            LogMessage(message, LogLevel.Warning);
        }

        public static void LogError(object message)
        {
            LogMessage(message, LogLevel.Error);
        }

        public static void LogFatal(object message)
        {
            LogMessage(message, LogLevel.Fatal);
        }

        public static void ReloadConfiguration()
        {
            try
            {
                //初始化日志对象
                XmlConfigurator.ConfigureAndWatch(new FileInfo("Logging.dll.log4net"));
            }
            catch (Exception ex)
            {
                // A failed reload is written through the current logger instead of being thrown to
                // the caller.
                LogException(ex, LogLevel.Error, "ReloadConfiguration Exception!");
            }
        }

        /// <summary>
        /// 更改日志文件保存位置
        /// </summary>
        /// <param name="fileAppenderName">FileAppender的名称</param>
        /// <param name="newFileName">新文件路径</param>
        public static void ChangeDefaultFilePath(string fileAppenderName, string newFileName)
        {
            // The inner logger is cast to the hierarchy Logger so that one of its appenders can be
            // looked up by name.
            Logger logger = _logger.Logger as Logger;
            FileAppender fileAppender = logger.GetAppender(fileAppenderName) as FileAppender;
            if (fileAppender == null)
            {
                LogMessage(fileAppenderName + " appender not exist in Default logger!", LogLevel.Warning);
                return;
            }
            // Setting File alone has no effect on output; ActivateOptions reopens the writer at
            // the new path.
            fileAppender.File = newFileName;
            fileAppender.ActivateOptions();
        }

        public static void LogMessage(object message, LogLevel level, ILog logger)
        {
            if (logger == null)
                return;

            LogMsgToLogger(logger, message, level);
        }

        /// <summary>
        /// 输出提示信息
        /// </summary>
        public static void LogMessage(object message, LogLevel level, string loggerName, string fileAppenderName, string newFileName)
        {
            if (string.IsNullOrEmpty(loggerName))
                return;
            // Exists returns null for a name that no logger has been created under, whereas
            // GetLogger would create a new one.
            ILog logger = LogManager.Exists(loggerName);
            if (logger == null)
            {
                // The warning goes through the shared logger, because the requested logger could
                // not be found.
                LogMessage(loggerName + " logger not exist in 'Logging.dll.log4net' file!", LogLevel.Warning);
                return;
            }

            Logger l = logger.Logger as Logger;
            FileAppender fileAppender = l.GetAppender(fileAppenderName) as FileAppender;
            if (fileAppender == null)
            {
                LogMessage(fileAppenderName + " appender not exist in " + loggerName + " logger!", LogLevel.Warning);
                return;
            }

            fileAppender.File = newFileName;
            fileAppender.ActivateOptions();
            // The message is written after the redirect, so it lands in the new file.
            LogMsgToLogger(logger, message, level);
        }

        /// <param name="fileAppenderName">FileAppender的名称</param>
        /// <param name="newFileName">新文件路径</param>
        public static void LogMessage(object message, LogLevel level, ILog logger, string fileAppenderName, string newFileName)
        {
            if (logger == null)
                return;

            Logger l = logger.Logger as Logger;
            FileAppender fileAppender = l.GetAppender(fileAppenderName) as FileAppender;
            if (fileAppender == null)
            {
                // The warning goes to the shared logger, not to the one passed in.
                LogMessage(fileAppenderName + " appender not exist in " + logger.Logger.Name + " logger!", LogLevel.Warning);
                return;
            }

            fileAppender.File = newFileName;
            fileAppender.ActivateOptions();
            LogMsgToLogger(logger, message, level);
        }
        #endregion
    }
}
