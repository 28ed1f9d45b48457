// Stand-in for the application, licence and certificate types of the Unified Automation OPC UA SDK,
// which no registry serves. The application loads its default configuration and keeps it; the
// project holds no SDK licence and none is made here, so Start always refuses. There is no network,
// no security provider and no certificate store on disk, so nothing raises the certificate events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using UnifiedAutomation.UaSchema;
using UnifiedAutomation.UaServer;

namespace UnifiedAutomation.UaBase
{
    public abstract class ApplicationInstanceBase
    {
        public object SecurityProvider { get; set; }
        public bool AutoCreateCertificate { get; set; }
        public ConfigurationInMemory ApplicationSettings { get; private set; }

        public event EventHandler<UntrustedCertificateEventArgs> UntrustedCertificate;
        public event EventHandler<CreateCertificateEventArgs> MissingApplicationCertificate;

        /// <summary>
        /// There is no configuration file here: the application's default configuration is loaded.
        /// </summary>
        public void LoadConfiguration(bool silent, bool isServer)
        {
            LoadDefaultConfiguration(isServer);
        }

        protected abstract void LoadDefaultConfiguration(bool isServer);

        protected void SetApplicationSettings(ConfigurationInMemory settings)
        {
            ApplicationSettings = settings;
            TraceStackModuleInfo.IncludeInfo = settings.TraceSettings != null && settings.TraceSettings.MasterTraceEnabled;
        }

        protected string GetDefaultOrganisationName()
        {
            string company = PlatformUtils.GetEntryAssembly()?.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            return string.IsNullOrEmpty(company) ? "InsertOrganisationName" : company;
        }

        /// <summary>
        /// Always refuses: this process holds no SDK licence.
        /// </summary>
        public void Start(ServerManager server, WaitCallback callback, object userData, bool waitForStart)
        {
            throw new InvalidOperationException("This process holds no licence for the OPC UA SDK, so the server cannot start.");
        }
    }

    /// <summary>
    /// Names the security provider the application asks for; the stand-in does no cryptography.
    /// </summary>
    public class BouncyCastleSecurityProvider
    {
    }

    public static class ApplicationLicenseManager
    {
        /// <summary>
        /// Licences are not read here: the stand-in grants none, whatever is registered.
        /// </summary>
        public static void AddProcessLicenses(Assembly assembly, string resourceName)
        {
        }
    }

    public static class PlatformUtils
    {
        public static string CombinePath(params string[] parts) => Path.Combine(parts);
        public static bool IsWindows() => Environment.OSVersion.Platform == PlatformID.Win32NT;
        public static Assembly GetEntryAssembly() => Assembly.GetEntryAssembly();
        public static object[] GetCustomAttributes(Assembly assembly, bool inherit) => assembly.GetCustomAttributes(inherit);
    }

    public static class FilePathUtils
    {
        public static string MakeValidFileName(string name)
        {
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalid, '_');
            }
            return name;
        }
    }

    /// <summary>
    /// Trace output of the stack, on when the application's settings turn tracing on.
    /// </summary>
    public static class TraceStackModuleInfo
    {
        public static bool IncludeInfo { get; internal set; }

        public static void Info(string format, params object[] args)
        {
            Trace.TraceInformation(args.Length == 0 ? format : string.Format(format, args));
        }
    }

    public interface ICertificate
    {
        string CommonName { get; }
        string ApplicationUri { get; }
        string SubjectName { get; }
        string IssuerName { get; }
        IList<string> DomainNames { get; }
        AsymmetricAlgorithm PublicKey { get; }
        DateTime ValidFrom { get; }
        DateTime ValidTo { get; }
    }

    /// <summary>
    /// Certificates trusted by the application, held in memory.
    /// </summary>
    public class CertificateStore
    {
        private readonly List<ICertificate> certificates = new List<ICertificate>();

        public void Add(ICertificate certificate, bool replaceExisting, bool withPrivateKey)
        {
            certificates.Remove(certificate);
            certificates.Add(certificate);
        }
    }

    public class UntrustedCertificateEventArgs : EventArgs
    {
        public ICertificate Certificate { get; internal set; }
        public CertificateStore TrustedStore { get; internal set; }
        public bool Accept { get; set; }
        public bool Persist { get; set; }
    }

    public class CreateCertificateEventArgs : EventArgs
    {
    }
}
