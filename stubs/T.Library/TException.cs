// Stand-in for TException of T.Library, the maker's helper library, which no registry serves.
// Writes an exception to standard error and appends it to error.log in the product's settings folder.
using System;
using System.IO;

namespace T.Library
{
    public static class TException
    {
        public static void Log(Exception exception)
        {
            string text = $"{DateTime.Now:O} {exception}";
            Console.Error.WriteLine(text);
            if (string.IsNullOrEmpty(ProductPaths.ToolsSettings))
            {
                return;
            }
            try
            {
                File.AppendAllText(ProductPaths.ToolsSettings + "error.log", text + Environment.NewLine);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
