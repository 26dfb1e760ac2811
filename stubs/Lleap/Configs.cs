// Stand-in for the outside Lleap.Common.Configs library: a config store that builds the shared
// folder settings. Only what 3g-tool calls is here.
using System;
using System.IO;

namespace Lleap.Common.Configs.SharedConfigurations
{
    public interface IBaseFolders
    {
        string LogFolder { get; }
    }
}

namespace Lleap.Common.Configs
{
    using Lleap.Common.Configs.SharedConfigurations;

    public class ConfigStore
    {
        private readonly string logFolder;

        /// <summary>
        /// Null folders take the defaults: the program's own folder, and "logs" inside it.
        /// </summary>
        public ConfigStore(string baseFolder = null, string logFolder = null)
        {
            this.logFolder = logFolder ?? Path.Combine(baseFolder ?? AppDomain.CurrentDomain.BaseDirectory, "logs");
        }

        public T Build<T>() where T : class
        {
            if (typeof(T) != typeof(IBaseFolders))
                throw new NotSupportedException("No settings of type " + typeof(T).Name);
            return (T)(object)new BaseFolders(logFolder);
        }

        private class BaseFolders : IBaseFolders
        {
            public BaseFolders(string logFolder)
            {
                LogFolder = logFolder;
            }

            public string LogFolder { get; }
        }
    }
}
