/*
 * Runs one-time startup after dependency injection has built its collaborators. It registers the
 * service provider with `ServiceLocator`, installs NLog file logging and initializes DataMind. On
 * Windows it extends the DLL search path. It sets the translation language and loads persisted
 * settings into the shared `AppFacade`. It ends by logging system information, which relies on
 * logging being configured first.
 */
namespace Fit.ZenmeNix.Application
{
    using Fit.Base.Services;
    using Fit.Base.Services.DataMind;
    using Fit.Base.Utils;
    using Fit.ZenmeNix.Data;
    using NLog.Config;
    using NLog.Layouts;
    using NLog.Targets;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.InteropServices;

    public class AppConfigurator
    {
        private IServiceProvider sp;
        private AppFacade facade;
        private DataMindService dataMindService;
        private TranslationService translationService;
        private IDatabaseContext databaseContext;
        public AppConfigurator(IServiceProvider sp, AppFacade facade, DataMindService dataMindService, TranslationService translationService, IDatabaseContext databaseContext)
        {
            this.sp = sp;
            this.facade = facade;
            this.dataMindService = dataMindService;
            this.translationService = translationService;
            this.databaseContext = databaseContext;
        }
        /// <summary>
        /// Order matters: NLog is configured before anything logs, and the facade's `FileSystem`
        /// must already be set, since logs, DataMind and libraries paths come from it.
        /// </summary>
        public void Configure()
        {
            ServiceLocator.Configure(this.sp);
            this.ConfigureNLog();
            this.ConfigureDataMind();
            if (OperatingSystem.IsWindows())
            {
                // The default DLL search directories are set before the CspStat folder under
                // Libraries is added. Unlike other folder lookups, this one passes false to
                // `GetChildDirectory`.
                WinApi.SetDefaultDllDirectories(0x00001000); /// https://learn.microsoft.com/en-us/windows/win32/api/libloaderapi/nf-libloaderapi-AddDllDirectory
                WinApi.AddDllDirectory(DirectoryUtils.GetChildDirectory(facade.FileSystem.LibrariesDirectory, "CspStat", false).FullName);
            }
            // English is set first, then the UI culture's language, so English is in place before
            // the system language is applied.
            this.translationService.SetLanguage("en");
            // The UI culture's two-letter code, for example "de" for a German UI. Settings are not
            // loaded yet, so a stored language is applied later through `ReconfigureBySettings`.
            this.translationService.SetLanguage(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            // Settings live as a single document with id 0; when none is stored, a default
            // `AppSettings` is used.
            this.facade.Settings = this.databaseContext.Database.GetCollection<AppSettings>().FindById(0) ?? new AppSettings();
            // Null when the entry assembly or its informational version attribute is absent; it
            // then appears empty in the message.
            var version = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            var os = RuntimeInformation.OSDescription;
            var architecture = RuntimeInformation.ProcessArchitecture.ToString();
            NLog.LogManager.GetCurrentClassLogger().Info($"System Information [SoftwareVersion={version}, OS={os}, Architecture={architecture}]");
        }
        private void ConfigureDataMind()
        {
            this.dataMindService.Initialize(this.facade.FileSystem.DataMindDirectory.FullName);
        }
        private void ConfigureNLog()
        {
            // https://github.com/NLog/NLog/wiki/Tutorial
            var logsDirectory = this.facade.FileSystem.LogsDirectory.FullName;
            // Step 1. Create configuration object 
            var config = new LoggingConfiguration();
            // Captured once so both targets write into the same per-run folder, for example a
            // start at 09:05:30 gives Logs/<shortdate>/09-05-30/<logger>.log.
            var dateTime = DateTime.Now;
            // Step 2. Create targets
            var fileTarget = new FileTarget { Layout = "${longdate} | ${level:uppercase=true} | ${message}", FileName = Path.Combine(logsDirectory, "${shortdate}", dateTime.ToString("HH-mm-ss"), "${logger}.log") };
            config.AddTarget("target", fileTarget);
            // Step 3. Define rules
            config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Debug, fileTarget));
            // The exception text is appended on a new line only when a log event carries an
            // exception.
            var errorsTarget = new FileTarget { Layout = "${longdate} | ${level:uppercase=true} | ${message}${onexception:${newline}${exception:format=tostring}}", FileName = Path.Combine(logsDirectory, "${shortdate}", dateTime.ToString("HH-mm-ss"), "_ERRORS_${logger}.log") };
            config.AddTarget("errorsTarget", errorsTarget);
            // Errors match both rules, so they appear in the main file and in the `_ERRORS_` file.
            config.LoggingRules.Add(new LoggingRule("*", NLog.LogLevel.Error, errorsTarget));
            // Step 4. Activate the configuration
            NLog.LogManager.Configuration = config;
        }
    }
}
