// Stand-in for the outside Lleap.Common.Logger library: a logger that hands on to Serilog's file
// sink. Loggers for the same file share one sink, so several callers in a process can write to it.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using Serilog;

namespace Lleap.Common.Logger.Enums
{
    public enum LoggingLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }
}

namespace Lleap.Common.Logger.Models
{
    public class Configuration
    {
        /// <summary>
        /// The log file is named after the program and lies in the "Logger:LogLocation" folder.
        /// </summary>
        public Configuration(NameValueCollection settings)
        {
            var name = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName) + ".log";
            CompleteLoggingFilePath = Path.Combine(settings["Logger:LogLocation"], name);
        }

        public string CompleteLoggingFilePath { get; }
    }
}

namespace Lleap.Common.Logger
{
    using Lleap.Common.Logger.Models;

    public interface ILogger
    {
        Configuration Config { get; }
        void Debug(string format, params object[] args);
        void Debug(string message, Exception exception);
        void Info(string format, params object[] args);
        void Info(string message, Exception exception);
        void Warn(string format, params object[] args);
        void Warn(string message, Exception exception);
        void Error(string format, params object[] args);
        void Error(string message, Exception exception);
    }

    public static class LoggerFactory
    {
        private static readonly ConcurrentDictionary<string, Serilog.ILogger> sinks = new ConcurrentDictionary<string, Serilog.ILogger>();

        public static ILogger Logger(Configuration config)
        {
            var sink = sinks.GetOrAdd(Path.GetFullPath(config.CompleteLoggingFilePath),
                path => new LoggerConfiguration().MinimumLevel.Debug().WriteTo.File(path).CreateLogger());
            return new SerilogLogger(config, sink);
        }

        private class SerilogLogger : ILogger
        {
            private readonly Serilog.ILogger sink;

            public SerilogLogger(Configuration config, Serilog.ILogger sink)
            {
                Config = config;
                this.sink = sink;
            }

            public Configuration Config { get; }
            public void Debug(string format, params object[] args) => sink.Debug(format, args);
            public void Debug(string message, Exception exception) => sink.Debug(exception, message);
            public void Info(string format, params object[] args) => sink.Information(format, args);
            public void Info(string message, Exception exception) => sink.Information(exception, message);
            public void Warn(string format, params object[] args) => sink.Warning(format, args);
            public void Warn(string message, Exception exception) => sink.Warning(exception, message);
            public void Error(string format, params object[] args) => sink.Error(format, args);
            public void Error(string message, Exception exception) => sink.Error(exception, message);
        }
    }
}
