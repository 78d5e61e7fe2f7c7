using System.IO;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    /// <summary>
    /// File system helpers
    /// </summary>
    public static class FileSystemUtils
    {
        /// <summary>
        /// Tells whether a file exists.
        /// </summary>
        /// <param name="path">The file's path.</param>
        /// <returns>True when it exists.</returns>
        public static bool FileExist(string path)
        {
            return File.Exists(path);
        }
    }
}
