/*
 * Maps the application's folder layout onto one base directory. Program, Local, Roaming and
 * Personal sit directly under the base, and every other folder or file hangs beneath one of them.
 * Each property recomputes its path on every read by chaining `GetChildDirectory` calls; no path
 * is cached. Directory lookups all pass true, while the file properties use `GetChildFile` and are
 * nullable.
 */
namespace Fit.ZenmeNix.Application
{
    using Fit.Base.Utils;

    public class AppFileSystem
    {
        /// <summary>
        /// Root of the whole tree; every other property resolves beneath it.
        /// </summary>
        private DirectoryInfo baseDirectory;
        public AppFileSystem(DirectoryInfo baseDirectory)
        {
            this.baseDirectory = baseDirectory;
        }
        public DirectoryInfo BaseDirectory => this.baseDirectory;
        /// <summary>
        /// Catalog, color profiles, firmwares, fonts, images, libraries and program configuration
        /// sit under Program.
        /// </summary>
        public DirectoryInfo CatalogDirectory => DirectoryUtils.GetChildDirectory(this.ProgramDataDirectory, "Catalog", true);
        public DirectoryInfo ColorProfilesDirectory => DirectoryUtils.GetChildDirectory(this.ProgramDataDirectory, "ColorProfiles", true);
        /// <summary>
        /// Custom files, the database, orders, pages to print, configuration and the settings file
        /// sit under Roaming.
        /// </summary>
        public DirectoryInfo CustomFilesDirectory => DirectoryUtils.GetChildDirectory(this.RoamingDirectory, "CustomFiles", true);
        public DirectoryInfo DatabaseDirectory => DirectoryUtils.GetChildDirectory(this.RoamingDirectory, "Database", true);
        /// <summary>
        /// Nested two levels down: base/Program/Libraries/DataMind; this is the folder
        /// `AppConfigurator` passes to DataMind.
        /// </summary>
        public DirectoryInfo DataMindDirectory => DirectoryUtils.GetChildDirectory(this.LibrariesDirectory, "DataMind", true);
        /// <summary>
        /// Nested under the order session: base/Local/OrderSession/DynamicImages.
        /// </summary>
        public DirectoryInfo DynamicImagesDirectory => DirectoryUtils.GetChildDirectory(this.OrderSessionDirectory, "DynamicImages", true);
        public DirectoryInfo FirmwaresDirectory => DirectoryUtils.GetChildDirectory(this.ProgramDataDirectory, "Firmwares", true);
        public DirectoryInfo FontsDirectory => DirectoryUtils.GetChildDirectory(this.ProgramDataDirectory, "Fonts", true);
        public DirectoryInfo ImagesDirectory => DirectoryUtils.GetChildDirectory(this.ProgramDataDirectory, "Images", true);
        public DirectoryInfo LibrariesDirectory => DirectoryUtils.GetChildDirectory(this.ProgramDataDirectory, "Libraries", true);
        /// <summary>
        /// Configuration folders exist under Local, Personal, Program and Roaming, each a separate
        /// path.
        /// </summary>
        public DirectoryInfo LocalConfigurationDirectory => DirectoryUtils.GetChildDirectory(this.LocalDirectory, "Configuration", true);
        public DirectoryInfo LocalDirectory => DirectoryUtils.GetChildDirectory(this.BaseDirectory, "Local", true);
        /// <summary>
        /// Nullable, unlike the directory properties.
        /// </summary>
        public FileInfo? LocalSettingsFile => DirectoryUtils.GetChildFile(this.LocalDirectory, "LocalSettings.json");
        /// <summary>
        /// Logs sit under Local; `AppConfigurator` adds date and time subfolders beneath it.
        /// </summary>
        public DirectoryInfo LogsDirectory => DirectoryUtils.GetChildDirectory(this.LocalDirectory, "Logs", true);
        public DirectoryInfo OrderSessionDirectory => DirectoryUtils.GetChildDirectory(this.LocalDirectory, "OrderSession", true);
        public DirectoryInfo OrdersDirectory => DirectoryUtils.GetChildDirectory(this.RoamingDirectory, "Orders", true);
        public DirectoryInfo OutputDirectory => DirectoryUtils.GetChildDirectory(this.LocalDirectory, "Output", true);
        public DirectoryInfo PagesToPrintDirectory => DirectoryUtils.GetChildDirectory(this.RoamingDirectory, "PagesToPrint", true);
        public DirectoryInfo PersonalConfigurationDirectory => DirectoryUtils.GetChildDirectory(this.PersonalDirectory, "Configuration", true);
        public DirectoryInfo PersonalDirectory => DirectoryUtils.GetChildDirectory(this.BaseDirectory, "Personal", true);
        public DirectoryInfo ProductCacheDirectory => DirectoryUtils.GetChildDirectory(this.LocalDirectory, "ProductCache", true);
        public DirectoryInfo ProgramConfigurationDirectory => DirectoryUtils.GetChildDirectory(this.ProgramDataDirectory, "Configuration", true);
        public DirectoryInfo ProgramDataDirectory => DirectoryUtils.GetChildDirectory(this.BaseDirectory, "Program", true);
        /// <summary>
        /// Shares the OrderSession parent with DynamicImages.
        /// </summary>
        public DirectoryInfo ReceivingFilesDirectory => DirectoryUtils.GetChildDirectory(this.OrderSessionDirectory, "ReceivingFiles", true);
        public DirectoryInfo RoamingConfigurationDirectory => DirectoryUtils.GetChildDirectory(this.RoamingDirectory, "Configuration", true);
        public DirectoryInfo RoamingDirectory => DirectoryUtils.GetChildDirectory(this.BaseDirectory, "Roaming", true);
        /// <summary>
        /// Resolved under base/Program/Images.
        /// </summary>
        public FileInfo? SaveAsPdfDefaultWatermarkFile => DirectoryUtils.GetChildFile(this.ImagesDirectory, "SaveAsPdfDefaultWatermark.png");
        /// <summary>
        /// A JSON settings file under Roaming, separate from the settings document
        /// `AppConfigurator` reads from the database.
        /// </summary>
        public FileInfo? SettingsFile => DirectoryUtils.GetChildFile(this.RoamingDirectory, "Settings.json");
        /// <summary>
        /// Temp, output, product cache and order session are all under Local.
        /// </summary>
        public DirectoryInfo TempDirectory => DirectoryUtils.GetChildDirectory(this.LocalDirectory, "Temp", true);
    }
}
