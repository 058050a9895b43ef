/*
 * Supplies where the program keeps its files and what it is called. The application directory
 * defaults to a SimplePackingDesktop folder in the user's application-data location, and
 * configuration lives in its Config subfolder. The version is read from the running assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace SimplePacking.Model.Common.Services.ApplicationData
{
    public interface IApplicationData
    {
        string ApplicationDirectory { get; }
        string ConfigDirectory { get; }
        string Name { get; }
        Version Version { get; }
    }

    /// <summary>
    /// Paths under the user's application-data folder SimplePackingDesktop, and the program's name
    /// and version.
    /// </summary>
    internal class ApplicationData : IApplicationData
    {
        public ApplicationData()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SimplePackingDesktop"))
        {
        }

        /// <summary>
        /// Any directory can be passed here; ConfigDirectory and every path built from
        /// ApplicationDirectory follow it.
        /// </summary>
        public ApplicationData(string applicationDirectory)
        {
            ApplicationDirectory = applicationDirectory;
        }

        public string ApplicationDirectory { get; }
        public string ConfigDirectory => Path.Combine(ApplicationDirectory, "Config");
        public string Name => "SimplePackingDesktop";
        /// <summary>
        /// GetEntryAssembly returns null when managed code is started from unmanaged code, so this
        /// assembly's version is used then.
        /// </summary>
        public Version Version => (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
    }
}
