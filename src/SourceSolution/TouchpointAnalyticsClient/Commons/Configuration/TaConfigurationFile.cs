using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Configuration
{
    /// <summary>
    /// The client's configuration: the XML file TaConfiguration.xml beside the program.
    /// A dotted key a.b.c names the element path a/b/c under the root element.
    /// </summary>
    public class TaConfigurationFile
    {
        private static readonly Lazy<TaConfigurationFile> _instance = new Lazy<TaConfigurationFile>(() => new TaConfigurationFile(Path.Combine(AppContext.BaseDirectory, "TaConfiguration.xml")));

        private readonly XmlDocument _document = new XmlDocument();

        private TaConfigurationFile(string path)
        {
            _document.Load(path);
        }

        /// <summary>
        /// Gets the configuration read from TaConfiguration.xml.
        /// </summary>
        public static TaConfigurationFile Instance => _instance.Value;

        /// <summary>
        /// Reads the text of an element.
        /// </summary>
        /// <param name="key">The dotted key.</param>
        /// <returns>The text, null when the element is missing.</returns>
        public string ReadString(string key)
        {
            return Find(key)?.InnerText;
        }

        /// <summary>
        /// Reads a number.
        /// </summary>
        /// <param name="key">The dotted key.</param>
        /// <returns>The number, null when the element is missing or not a number.</returns>
        public int? ReadInt(string key)
        {
            return int.TryParse(ReadString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : null;
        }

        /// <summary>
        /// Reads a boolean.
        /// </summary>
        /// <param name="key">The dotted key.</param>
        /// <returns>The boolean, null when the element is missing or not a boolean.</returns>
        public bool? ReadBool(string key)
        {
            return bool.TryParse(ReadString(key), out bool value) ? value : null;
        }

        /// <summary>
        /// Reads the texts of an element's child elements.
        /// </summary>
        /// <typeparam name="T">The type of the items.</typeparam>
        /// <param name="key">The dotted key.</param>
        /// <returns>The items, null when the element is missing.</returns>
        public List<T> ReadList<T>(string key)
        {
            return Find(key)?.ChildNodes.OfType<XmlElement>()
                .Select(element => (T)Convert.ChangeType(element.InnerText, typeof(T), CultureInfo.InvariantCulture))
                .ToList();
        }

        private XmlNode Find(string key)
        {
            return _document.DocumentElement.SelectSingleNode(key.Replace('.', '/'));
        }
    }
}
