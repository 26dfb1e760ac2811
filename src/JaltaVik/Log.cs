/*
 * Routes the program's log calls to one shared logger built from app settings, with the log folder
 * taken from the shared base-folder configuration. Each public level method forwards to one of two
 * private senders. These pick the logger call by level and, if logging fails, write to Serilog's
 * SelfLog instead of throwing. Error-level calls also set Tools.IsError after logging, so any
 * error logged here raises that flag.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using Lleap.Common.Configs;
using Lleap.Common.Configs.SharedConfigurations;
using Lleap.Common.Logger;
using Lleap.Common.Logger.Models;
using Lleap.Common.Logger.Enums;
using Serilog.Debugging;

namespace JaltaVik
{
    public static class Log
    {
        /// <summary>
        /// Created once during type initialization, so a failure while building the configuration
        /// surfaces as a TypeInitializationException on the first use of Log.
        /// </summary>
        private static ILogger _logger = LoggerFactory.Logger(GetLoggerConfiguration());
        /// <summary>
        /// Read from the live logger's configuration, so it reflects the folder chosen in
        /// GetLoggerConfiguration.
        /// </summary>
        public static string FilePath => _logger.Config.CompleteLoggingFilePath;

        public static void Info(string format)
        {
            SendToLogger(format, Array.Empty<object>(), LoggingLevel.Info);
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
            SendToLogger(format, Array.Empty<object>(), LoggingLevel.Warn);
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
            SendToLogger(format, Array.Empty<object>(), LoggingLevel.Error);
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
                // Only the four listed levels are written; any other LoggingLevel passes through
                // the switch and logs nothing.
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
                // Catching here keeps a broken logger from throwing into the caller's own work.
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

        private static Lleap.Common.Logger.Models.Configuration GetLoggerConfiguration()
        {
            // Copying AppSettings into a new collection lets the log location be overridden below
            // without touching ConfigurationManager.AppSettings itself.
            NameValueCollection settings = new (ConfigurationManager.AppSettings);

            // ConfigStore is built with two null arguments and asked for IBaseFolders; its
            // LogFolder replaces any Logger:LogLocation value from the config file.
            ConfigStore configStore = new (null, null);
            IBaseFolders baseFolders = configStore.Build<IBaseFolders>();
            settings["Logger:LogLocation"] = baseFolders.LogFolder;

            return new(settings);
        }
    }
}
