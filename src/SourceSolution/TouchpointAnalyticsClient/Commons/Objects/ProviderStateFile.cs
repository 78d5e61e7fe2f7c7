using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// A provider's state between runs: the JSON of the data classes it stored, kept in one file
    /// </summary>
    public class ProviderStateFile
    {
        private readonly string _path;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProviderStateFile"/> class, reading the file when it exists.
        /// </summary>
        /// <param name="path">The path of the state file.</param>
        public ProviderStateFile(string path)
        {
            _path = path;
            DataClasses = File.Exists(path) ? JsonSerializer.Deserialize<List<string>>(File.ReadAllText(path)) : new List<string>();
        }

        /// <summary>
        /// Gets or sets the JSON of the stored data classes.
        /// </summary>
        public List<string> DataClasses { get; set; }

        /// <summary>
        /// Writes the stored data classes to the file.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(_path, JsonSerializer.Serialize(DataClasses));
        }
    }
}
