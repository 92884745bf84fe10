/*
 * Collects the licence texts of the bundled packages. Each entry of Licenses is built once, on
 * first use of LicenseManager, by reading to its end the embedded resource named "Licenses." plus
 * the file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace IrasDisplayLauncher
{
    public class License
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    /// <summary>
    /// Licences of the third-party packages shipped with the launcher; the texts are embedded
    /// from Licenses/.
    /// </summary>
    public static class LicenseManager
    {
        public static List<License> Licenses { get; } = new List<License>
        {
            Load("Newtonsoft.Json", "Newtonsoft.Json.txt"),
            Load("RestSharp", "RestSharp.txt"),
            Load("System.Text.Json, System.Memory, System.Resources.Extensions (.NET)", "DotNetLibraries.txt"),
            Load("Polyfill", "Polyfill.txt"),
        };

        private static License Load(string _name, string _file)
        {
            // The name must match the embedded resource. A missing resource gives a null stream,
            // the StreamReader constructor then throws, and the static initializer fails.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Licenses." + _file))
            using (var reader = new StreamReader(stream))
            {
                return new License { Name = _name, Text = reader.ReadToEnd() };
            }
        }
    }
}
