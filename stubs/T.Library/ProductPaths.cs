// Stand-in for ProductPaths and ProductInfo of T.Library, the maker's helper library, which no registry
// serves. The settings folder is the product's folder under the user's application data.
using System;
using System.IO;
using System.Reflection;

namespace T.Library
{
    public static class ProductPaths
    {
        /// <summary>
        /// The per-user settings folder, ending with a directory separator; null until PreparePaths.
        /// </summary>
        public static string ToolsSettings { get; private set; }

        public static void PreparePaths(string productName, string version)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), productName);
            Directory.CreateDirectory(folder);
            ToolsSettings = folder + Path.DirectorySeparatorChar;
        }
    }

    public static class ProductInfo
    {
        private static Assembly Entry => Assembly.GetEntryAssembly() ?? typeof(ProductInfo).Assembly;

        public static string ProductName =>
            Entry.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? Entry.GetName().Name;

        public static string FullVersionOutput =>
            Entry.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? Entry.GetName().Version.ToString();
    }
}
