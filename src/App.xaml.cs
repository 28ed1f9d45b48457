/*
 * Starts the application: it hooks assembly resolution, reads command-line switches, picks a
 * configuration file and applies the switches to that file. It then saves the file and opens
 * MainWindow with the resulting settings. Each setting has a value and a "should set" flag, so
 * only switches actually given replace what the file holds. Any exception during startup is handed
 * to TException.Log, and in that case no window is shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using T.Library;

namespace OPCUASimulator
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// The first three switches are exact flags. The last three are prefixes whose value follows
    /// directly, as in "/port:4841" or "/config:C:\cfg\sim.xml". All are compared
    /// case-insensitively after trimming.
    /// </summary>
    private const string MINIMIZED = "/minimized";
    private const string AUTO_START = "/autoStart";
    private const string AUTO_TRUST_CLIENT_CERTIFICATES = "/autoTrustClientCertificates";
    private const string PORT = "/port:";
    private const string CONFIG = "/config:";
    private const string PATH = "/path:";
    private void Application_Startup(object sender, StartupEventArgs e)
    {
      // Registered before the startup logic runs, so any assembly the runtime fails to find from
      // here on can fall back to CurrentDomain_AssemblyResolve.
      AppDomain.CurrentDomain.AssemblyResolve += this.CurrentDomain_AssemblyResolve;

      _Application_Startup(e.Args);
    }
    private void _Application_Startup(string[] args)
    {
      try
      {
        ProductPaths.PreparePaths(ProductInfo.ProductName, ProductInfo.FullVersionOutput);
        string configurationFile = string.Empty;
        string configurationFilePath = string.Empty;
        bool isMinimized = false;
        bool shouldSetMinimized = false;
        bool shouldAutoStart = false;
        bool shouldSetAutoStart = false;
        bool shouldAutoTrustClients = false;
        bool shouldSetAutoTrustClients = false;
        int serverPort = 4840;
        bool shouldSetServerPort = false;

        if (args != null)
        {
          for (int i = 0; i < args.Length; i++)
          {
            var param = args[i];

            if (string.IsNullOrEmpty(args[i]))
            {
              continue;
            }
            param = param.Trim();
            // A switch that is repeated is applied again, so the last one wins. For example,
            // "/port:4841 /port:x" ends with port 0 and the flag cleared, so the earlier valid
            // port is dropped as well.
            if (StringsAreEqualIgnoreCase(param, MINIMIZED))
            {
              isMinimized = true;
              shouldSetMinimized = true;
            }
            else if (StringsAreEqualIgnoreCase(param, AUTO_START))
            {
              shouldAutoStart = true;
              shouldSetAutoStart = true;
            }
            else if (StringsAreEqualIgnoreCase(param, AUTO_TRUST_CLIENT_CERTIFICATES))
            {
              shouldAutoTrustClients = true;
              shouldSetAutoTrustClients = true;
            }
            else if (StringStartsWithIgnoreCase(param, CONFIG))
            {
              configurationFile = GetValueFromStringParam(CONFIG, param);
            }
            else if (StringStartsWithIgnoreCase(param, PATH))
            {
              // The value is joined to the file name with no separator, so it needs a trailing
              // one: "/path:C:\cfg\" gives "C:\cfg\OPCUASimulator.config.xml".
              configurationFilePath = GetValueFromStringParam(PATH, param);
            }
            else if (StringStartsWithIgnoreCase(param, PORT))
            {
              // A missing, non-numeric, zero or negative port value gives 0 and is ignored, so the
              // configured port stays.
              serverPort = GetIntValeFromStringParam(PORT, param);
              shouldSetServerPort = serverPort > 0;
            }
          }
        }
        string toolsSettingsPath = ProductPaths.ToolsSettings;

        // Fallback order: the /config: file if it exists, then the file in the /path: folder, then
        // the file in the tools settings folder, then the file in the application base directory.
        bool fileExists = !string.IsNullOrEmpty(configurationFile) && File.Exists(configurationFile);
        if (!fileExists && !string.IsNullOrEmpty(configurationFilePath) && File.Exists(configurationFilePath + "OPCUASimulator.config.xml"))
        {
          configurationFile = configurationFilePath + "OPCUASimulator.config.xml";
          fileExists = true;
        }
        if (!fileExists && File.Exists(toolsSettingsPath + "OPCUASimulator.config.xml"))
        {
          configurationFile = toolsSettingsPath + "OPCUASimulator.config.xml";
          fileExists = true;
        }
        // The last fallback is used whether or not it exists, so the parser and the window always
        // receive a non-empty path.
        if (!fileExists)
        {
          configurationFile = AppContext.BaseDirectory + "OPCUASimulator.config.xml";
          fileExists = true;
        }

        var simulator = Classes.XmlParser.Simulator.CreateSimulatorClassFromConfigurationFile(configurationFile);
        Classes.XmlParser.SimulatorControl simulatorControl = null;
        if (simulator != null)
        {
          if (shouldSetAutoStart)
          {
            simulator.SimulatorControl.AutoStart = shouldAutoStart;
          }
          if (shouldSetMinimized)
          {
            simulator.SimulatorControl.Minimized = isMinimized;
          }
          if (shouldSetAutoTrustClients)
          {
            simulator.SimulatorControl.AutoTrustClientCertificates = shouldAutoTrustClients;
          }
          if (shouldSetServerPort)
          {
            simulator.SimulatorControl.ServerPort = serverPort;
          }
          // Writing the overrides back makes them persist for later runs started without the
          // switches. The window reads this saved file again itself.
          simulator.SaveXmlConfigurationFile(out var saveMessage);
          simulatorControl = simulator.SimulatorControl;
        }

        // simulatorControl stays null when the configuration could not be parsed. The window then
        // uses its own defaults.
        MainWindow window = new MainWindow(configurationFile,simulatorControl);
        window.Show();
      }
      catch (Exception ex)
      {
        TException.Log(ex);
      }
    }
    /// <summary>
    /// Handles a failed load by looking for "&lt;simple name&gt;.dll" one folder above the
    /// executable. For example, "Foo, Version=..." requested by C:\app\bin\Sim.exe loads
    /// C:\app\bin\..\Foo.dll. Requests for ".resources" assemblies return null straight away, so
    /// the runtime falls back to neutral resources. Any exception is swallowed and null is
    /// returned, so the load fails in the normal way.
    /// </summary>
    private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
    {
      try
      {
        if (!string.IsNullOrEmpty(args.Name))
        {
          var parts = args.Name.Split(',');
          if (parts[0].EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
          {
            return null;
          }
          var path = Process.GetCurrentProcess().MainModule.FileName;
          // Keeps everything up to and including the last directory separator, so the folder ends
          // with a separator.
          var dir = path.Remove(path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
          string fullPath = dir + ".." + Path.DirectorySeparatorChar + parts[0] + ".dll";
          return Assembly.LoadFrom(fullPath);
        }
      }
      catch
      {
      }
      return null;
    }
    private bool StringsAreEqualIgnoreCase(string str1, string str2)
    {
      return string.Equals(str1, str2, StringComparison.OrdinalIgnoreCase);
    }
    private bool StringStartsWithIgnoreCase(string str1, string str2)
    {
      return str1.StartsWith(str2, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Returns the trimmed argument minus the switch prefix, e.g. "/config:a.xml" gives "a.xml".
    /// The caller has already checked the prefix with StringStartsWithIgnoreCase. Null or empty
    /// input gives "".
    /// </summary>
    private string GetValueFromStringParam(string start, string str)
    {
      if (string.IsNullOrEmpty(start) || string.IsNullOrEmpty(str))
      {
        return "";
      }
      start = start.Trim();
      str = str.Trim();
      int index = start.Length;
      if (index < 0)
      {
        return "";
      }
      return str.Substring(index);
    }
    /// <summary>
    /// Parses the text after the prefix and keeps only positive values: "/port:4841" gives 4841,
    /// while "/port:-1", "/port:0", "/port:" and "/port:abc" all give 0.
    /// </summary>
    private int GetIntValeFromStringParam(string start, string str)
    {
      if (string.IsNullOrEmpty(start) || string.IsNullOrEmpty(str))
      {
        return 0;
      }
      start = start.Trim();
      str = str.Trim();
      int index = start.Length;
      if (index < 0)
      {
        return 0;
      }
      if (int.TryParse(str.Substring(index), out var intVal))
      {
        if (intVal > 0)
        {
          return intVal;
        }
        return 0;
      }
      return 0;
    }
    public void EnsureDirectoryExists(string directoryName)
    {
      if (!Directory.Exists(directoryName))
      {
        Directory.CreateDirectory(directoryName);
      }
    }
  }
}
