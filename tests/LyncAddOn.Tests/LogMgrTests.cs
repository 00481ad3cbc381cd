using System;
using System.IO;

using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LyncAddOn.Tests
{
    /// <summary>
    /// Drives LogMgr as the programs do, against the shipped Logging.dll.log4net.
    /// </summary>
    public class LogMgrTests
    {
        private static FileAppender DefaultFileAppender()
        {
            Logger logger = (Logger)LogManager.GetLogger(typeof(LogMgr).Assembly, "DefaultLogger").Logger;
            return (FileAppender)logger.GetAppender("DefaultFileAppender");
        }

        private static string ReadLog(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        private static string NewLogFile()
        {
            return Path.Combine(Path.GetTempPath(), "logmgr-" + Guid.NewGuid().ToString("N") + ".log");
        }

        [Fact]
        public void MessageLandsInTheConfiguredFile()
        {
            string file = DefaultFileAppender().File;
            string text = "message-" + Guid.NewGuid();

            LogMgr.LogMessage(text, LogLevel.Warning);

            Assert.Contains("WARN  " + text, ReadLog(file));
        }

        [Fact]
        public void ChangeDefaultFilePathMovesLaterMessagesAndWarnsForUnknownAppender()
        {
            string original = DefaultFileAppender().File;
            string moved = NewLogFile();
            try
            {
                LogMgr.ChangeDefaultFilePath("DefaultFileAppender", moved);
                LogMgr.LogError("after-move");
                LogMgr.ChangeDefaultFilePath("NoSuchAppender", NewLogFile());

                string log = ReadLog(moved);
                Assert.Contains("ERROR after-move", log);
                Assert.Contains("NoSuchAppender appender not exist in Default logger!", log);
                Assert.DoesNotContain("after-move", ReadLog(original));
            }
            finally
            {
                LogMgr.ChangeDefaultFilePath("DefaultFileAppender", original);
            }
        }

        [Fact]
        public void UnknownLoggerNameWarnsInsteadOfThrowing()
        {
            LogMgr.LogMessage("unused", LogLevel.Info, "NoSuchLogger", "DefaultFileAppender", NewLogFile());

            Assert.Contains("NoSuchLogger logger not exist in 'Logging.dll.log4net' file!", ReadLog(DefaultFileAppender().File));
        }

        [Fact]
        public void ConfigLevelReportsTheConfiguredThreshold()
        {
            Assert.Equal(LogLevel.Debug, LogMgr.ConfigLevel);
        }
    }
}
