using System.Reflection;
using System.IO;
namespace JaltaVik
{
	/// <summary>
	/// Helper class for things like constants etc.
	/// </summary>
    public class Constants
    {
    	private static string executingAssemblyPath = null;

    	/// <summary>
		/// The name of the installation program.
		/// </summary>
		public static string InstallationProgramName
		{
			get {
				return "3g-tool";
			}
		}

        /// <summary>
        /// Computed on first read and cached; no lock guards it, so concurrent first reads can each
        /// compute it, giving the same result.
        /// </summary>
        public static string ExecutingAssemblyPath
        {
            get
            {
                if (executingAssemblyPath == null)
                {
                    executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                }
                return executingAssemblyPath;
            }
        }
	}
}
