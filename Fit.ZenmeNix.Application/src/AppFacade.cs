/*
 * Acts as the shared entry point to application services. It exposes the file system,
 * configuration, operations and translation service passed in at construction. Grain-backed
 * services are resolved through `GetGrain` on every property read. `Settings` starts as defaults
 * and is replaced by the stored settings during startup. `ReconfigureBySettings` then pushes the
 * language and unit choice to the user interface grain.
 */
namespace Fit.ZenmeNix.Application
{
    using Fit.Base.Services;
    using Fit.Base.Utils;
    using Fit.ZenmeNix.Application.OrderCreator;
    using Fit.ZenmeNix.Application.OrderEnvelopeProcessor;
    using Fit.ZenmeNix.Application.PrinterMonitor;
    using Fit.ZenmeNix.Application.UserInterface;
    using Fit.Flazor;
    using System.Globalization;

    public class AppFacade : Facade
    {
        private AppFileSystem fileSystem;
        private AppConfiguration configuration;
        private AppOperations operations;
        private TranslationService translationService;
        public AppFacade(IServiceProvider sp, AppFileSystem fileSystem, AppConfiguration configuration, AppOperations operations, TranslationService translationService) : base(sp)
        {
            this.fileSystem = fileSystem;
            this.configuration = configuration;
            this.operations = operations;
            // Placeholder defaults so `Settings` is never null before startup loads the stored
            // ones.
            this.Settings = new AppSettings();
            this.translationService = translationService;
        }
        public AppConfiguration Configuration => this.configuration;
        public AppFileSystem FileSystem => this.fileSystem;
        /// <summary>
        /// Not cached: each read calls `GetGrain` again.
        /// </summary>
        public IHostMessageManager HostMessageManager => GetGrain<IHostMessageManager>();
        public AppOperations Operations => this.operations;
        public IOrderCreatorGrain OrderCreator => GetGrain<IOrderCreatorGrain>();
        public IOrderEnvelopeProcessor OrderEnvelopeProcessor => GetGrain<IOrderEnvelopeProcessor>();
        public IPrinterMonitor PrinterMonitor => GetGrain<IPrinterMonitor>();
        public AppSettings Settings { get; set; }
        public TranslationService TranslationService => this.translationService;
        public IUserInterfaceGrain UserInterface => GetGrain<IUserInterfaceGrain>();
        public async Task ReconfigureBySettings()
        {
            // An empty stored language falls back to `CurrentCulture`, not the UI culture used
            // during startup.
            if (this.Settings.Language.HasContent()) await this.UserInterface.ChangeLanguage(this.Settings.Language); else await this.UserInterface.ChangeLanguage(CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            // "Inches" in any letter case selects inches (true); any other value selects false.
            if (this.Settings.UnitOfMeasure.SafeEquals("Inches", StringComparison.OrdinalIgnoreCase)) await this.UserInterface.ChangeUnitOfMeasure(true); else await this.UserInterface.ChangeUnitOfMeasure(false);
        }
    }
}
