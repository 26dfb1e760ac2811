/*
 * Exposes a fixed installation program name and the executing assembly's folder, which is computed
 * once on first access and then cached.
 */
using System.Reflection;
using System.IO;

namespace ObbeNor
{
    public class Constants
    {
        public static string InstallationProgramName => "3g-tool";

        static string executingAssemblyPath;
        public static string ExecutingAssemblyPath => executingAssemblyPath ?? (executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
    }
}
