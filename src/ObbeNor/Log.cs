/*
 * Static front end over the shared logger library. The logger is built once, on first use of the
 * class, from a copy of the app settings whose log location points to the configured log folder.
 * The Info, Warning and Error overloads feed two private senders: one takes a format string with
 * arguments, the other a message with an exception. Both senders catch any logger failure and
 * report it to Serilog's SelfLog instead of throwing. Every Error overload also sets
 * Tools.IsError, so other code can tell afterwards that an error was logged.
 */
using Lleap.Common.Configs;
using Lleap.Common.Configs.SharedConfigurations;
using Lleap.Common.Logger;
using Lleap.Common.Logger.Enums;
using Lleap.Common.Logger.Models;
using System;
using System.Configuration;
using Serilog;
using Serilog.Debugging;
using ILogger = Lleap.Common.Logger.ILogger;
using Configuration = Lleap.Common.Logger.Models.Configuration;

namespace ObbeNor
{
    public static class Log
    {
        /// <summary>
        /// Runs once in the static initializer. If GetLoggerConfiguration throws, the type fails to
        /// initialize and every later call on Log throws TypeInitializationException.
        /// </summary>
        static ILogger _logger = LoggerFactory.Logger(GetLoggerConfiguration());
        /// <summary>
        /// Full path of the file the logger writes, as resolved by the logger's configuration.
        /// </summary>
        public static string FilePath => _logger.Config.CompleteLoggingFilePath;

        public static void Info(string format)
        {
            // An empty argument array means the text goes to the logger as a format with nothing
            // to substitute.
            SendToLogger(format, new object[] { }, LoggingLevel.Info);
        }

        public static void Info(string format, params object[] args)
        {
            SendToLogger(format, args, LoggingLevel.Info);
        }

        public static void Info(Exception ex, string message)
        {
            SendExceptionToLogger(message, ex, LoggingLevel.Info);
        }

        public static void Warning(string format)
        {
            SendToLogger(format, new object[] { }, LoggingLevel.Warn);
        }

        public static void Warning(string format, params object[] args)
        {
            SendToLogger(format, args, LoggingLevel.Warn);
        }

        public static void Warning(Exception ex, string message)
        {
            SendExceptionToLogger(message, ex, LoggingLevel.Warn);
        }

        public static void Error(string format)
        {
            SendToLogger(format, new object[] { }, LoggingLevel.Error);
            // Set even when SendToLogger failed, because that method swallows logger errors.
            Tools.IsError = true;
        }

        public static void Error(string format, params object[] args)
        {
            SendToLogger(format, args, LoggingLevel.Error);
            Tools.IsError = true;
        }

        public static void Error(Exception ex, string message)
        {
            SendExceptionToLogger(message, ex, LoggingLevel.Error);
            Tools.IsError = true;
        }        

        private static void SendToLogger(string format, object[] args, LoggingLevel level)
        {

            try
            {
                // None of the public methods here pass Debug, so that case is reached only if
                // another level mapping is added.
                switch (level)
                {
                    case LoggingLevel.Debug:
                        _logger.Debug(format, args);
                        break;
                    case LoggingLevel.Warn:
                        _logger.Warn(format, args);
                        break;
                    case LoggingLevel.Info:
                        _logger.Info(format, args);
                        break;
                    case LoggingLevel.Error:
                        _logger.Error(format, args);
                        break;
                }
            }
            catch (Exception ex)
            {
                // SelfLog output is discarded unless SelfLog has been enabled, so a failed write
                // here can pass unnoticed.
                SelfLog.WriteLine($"Failed to write to log. Original Message: {format}, Args: {args}. Logger Error: {ex.Message}");
            }

        }

        private static void SendExceptionToLogger(string message, Exception exception, LoggingLevel level)
        {
            try
            {
                switch (level)
                {
                    case LoggingLevel.Debug:
                        _logger.Debug(message, exception);
                        break;
                    case LoggingLevel.Warn:
                        _logger.Warn(message, exception);
                        break;
                    case LoggingLevel.Info:
                        _logger.Info(message, exception);
                        break;
                    case LoggingLevel.Error:
                        _logger.Error(message, exception);
                        break;
                }
            }
            catch (Exception ex)
            {
                SelfLog.WriteLine($"Failed to write to log. Original Message: {message}. Logger Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Sets "Logger:LogLocation" to the configured log folder in a copy of the app settings, then
        /// builds the logger configuration from that copy.
        /// </summary>
        private static Configuration GetLoggerConfiguration()
        {
            var appSettings = new System.Collections.Specialized.NameValueCollection(ConfigurationManager.AppSettings);

            var configStore = new ConfigStore();
            // The log folder comes from the folder settings built by the config store, not from
            // the app settings file.
            var configSettings = configStore.Build<IBaseFolders>();
            var logFolderPath = configSettings.LogFolder;

            // ConfigurationManager.AppSettings is read-only, so this writes into the copy only, and
            // other readers of the app settings do not see the value.
            appSettings["Logger:LogLocation"] = logFolderPath;

            return new Configuration(appSettings);
        }
    }
}
