/*
 * Builds the pieces the Blazor host needs at startup. It provides service-collection extensions
 * that register the database context and the printing and page-composition singletons, and a
 * builder extension that sets up a localhost Orleans silo. The Orleans setup adds long timeouts, a
 * pass-through serializer and a call filter that logs and flushes grains. Static helpers locate
 * the data folder and merge the configuration files found beneath it. They also load the Ixvono
 * options from a spreadsheet.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Base.Printing.Ixvono;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles;
using Fit.ZenmeNix.Domain.Catalog.Entities.OutputProfiles.Ixvono;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog;
using Orleans.Configuration;
using Orleans.Hosting;
using Orleans.Serialization;
using Orleans.Serialization.Buffers;
using Orleans.Serialization.Cloning;
using Orleans.Serialization.Codecs;
using Orleans.Serialization.Configuration;
using Orleans.Serialization.Serializers;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.BlazorApp
{
    public static class ProgramHelper
    {
        #region methods

        public static IServiceCollection AddDatabase(this IServiceCollection services, AppFileSystem fileSystem)
        {
            #region configure Database 

            // The factory runs lazily, on the first resolve of IDatabaseContext, and only once per
            // container, so every consumer shares one connected context.
            services.AddSingleton<IDatabaseContext>((sp) =>
            {
                var d = new DefaultDatabaseContext(fileSystem.DatabaseDirectory);
                d.Connect();
                return d;
            });

            #endregion
            return services;
        }

        public static IServiceCollection AddDomainObjects(this IServiceCollection services)
        {
            // All of these are singletons, so one shared instance of each lives for the whole
            // application.
            services.AddSingleton<IxvonoService>();
            services.AddSingleton<IxvonoOrderEnvelopeProcessor>();
            services.AddSingleton<IxvonoPrintQueuePagePrinter>();
            services.AddSingleton<IPrintQueuePagePrinterContext, PrintQueuePagePrinterContext>();
            services.AddSingleton<FlexyPageComposer>();
            return services;
        }

        public static IHostApplicationBuilder AddOrleansConfiguration(this IHostApplicationBuilder builder)
        {
            // Each of these three registrations creates its own CustomOrleansSerializer instance,
            // one per interface.
            builder.Services.AddSingleton<IGeneralizedCodec, CustomOrleansSerializer>();
            builder.Services.AddSingleton<IGeneralizedCopier, CustomOrleansSerializer>();
            builder.Services.AddSingleton<ITypeFilter, CustomOrleansSerializer>();

            builder.UseOrleans(siloBuilder =>
            {
                siloBuilder.Configure<SiloMessagingOptions>(options =>
                {
                    // Both timeouts are set to one day, so a caller waits up to a day for a grain
                    // response whether or not a debugger is attached.
                    options.ResponseTimeout = TimeSpan.FromDays(1);
                    options.ResponseTimeoutWithDebugger = TimeSpan.FromDays(1);
                });

                #region configurate cluster

                siloBuilder.UseLocalhostClustering();

                #endregion

                // Runs around every incoming grain call. It logs the method name and the arguments
                // that can be rendered, then invokes the grain and logs any failure.
                siloBuilder.AddIncomingGrainCallFilter(async (context) =>
                {
                    var logger = LogManager.GetLogger(context.Grain.GetType().Name);
                    logger.Info(context.MethodName);
                    for (int i = 0; i < context.Request.GetArgumentCount(); i++)
                    {
                        var arg_i = context.Request.GetArgument(i);
                        // Only strings, value types and enumerables are logged; arguments of any
                        // other type are skipped without a log line.
                        if (arg_i is string || arg_i is System.ValueType || arg_i is System.Collections.IEnumerable)
                        {
                            try
                            {
                                // Serialization errors are marked handled and reference loops are
                                // ignored, so a partly unserializable argument still yields some
                                // JSON; anything that escapes is logged by the catch.
                                logger.Info($"  {Newtonsoft.Json.JsonConvert.SerializeObject(arg_i, new Newtonsoft.Json.JsonSerializerSettings { Error = (serializer, error) => { error.ErrorContext.Handled = true; }, ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore })}");
                            }
                            catch (Exception ex)
                            {
                                logger.Info($"{ex}");
                            }
                        }
                    }
                    try
                    {
                        await context.Invoke();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                        // Logs the grain exception and passes it on to the caller.
                        throw;
                    }
                    finally
                    {
                        // This runs after both success and failure, and it is awaited before the
                        // result or exception reaches the caller.
                        if (context.Grain is IFlushable f) await f.Flush();
                    }
                });

                siloBuilder.Configure<GrainCollectionOptions>(options =>
                {
                    // With a collection age of 1000 days, idle grains are in practice never
                    // deactivated.
                    options.CollectionAge = TimeSpan.FromDays(1000);
                });

                siloBuilder.ConfigureLogging(logging =>
                {
                    // Level None silences every log category that starts with "Orleans".
                    logging.AddFilter("Orleans", Microsoft.Extensions.Logging.LogLevel.None);
                });
            });
            return builder;
        }

        public static AppConfiguration GetAppConfiguration(AppFileSystem fileSystem)
        {
            // The order of this array, together with the sorting below, sets the order of the
            // texts handed to the merge.
            var cd = new[]
            {
                fileSystem.ProgramConfigurationDirectory,
                fileSystem.RoamingConfigurationDirectory,
                fileSystem.LocalConfigurationDirectory,
                fileSystem.PersonalConfigurationDirectory
            };
            var ass = Assembly.GetAssembly(typeof(AppConfiguration));
            // The embedded System.conf is always the first text in the list.
            using (var s = ass.GetManifestResourceStream("Fit.ZenmeNix.Application.System.conf"))
            using (var sr = new StreamReader(s))
            {
                var txt0 = sr.ReadToEnd();
                var list = new[] { txt0 }.ToList();
                foreach (var item in cd)
                {
                    var fa = item.GetFiles("*.conf");
                    // Files are sorted by name inside each directory. For example, b.conf and
                    // a.conf in the program directory and c.conf in the roaming directory are
                    // passed as System.conf, a.conf, b.conf, c.conf.
                    list.AddRange(fa.OrderBy(x => x.Name).Select(x => File.ReadAllText(x.FullName)));
                }
                return HoconUtils.Merge<AppConfiguration>(list.ToArray());
            }
        }

        public static AppFileSystem GetAppFileSystem()
        {
            string f = null;
            // Candidate folders are checked in this order: the base directory, its parent, then
            // the desktop.
            foreach (var basePath in new[]
            {
                AppDomain.CurrentDomain.BaseDirectory,
                new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName,
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            })
            {
                // Once a D3Data folder has been found, later candidates are ignored, so the first
                // match wins.
                if (f == null)
                {
                    foreach (var sub in new[] { "D3Data" })
                    {
                        var d = Path.Combine(basePath, sub);
                        if (Directory.Exists(d))
                        {
                            f = d;
                        }
                    }
                }
            }
            // If no candidate has a D3Data folder, f is still null and the DirectoryInfo
            // constructor throws ArgumentNullException.
            var fileSystem = new AppFileSystem(new DirectoryInfo(f));
            return fileSystem;
        }

        public static IxvonoSystemOptions GetIxvonoSystemOptions()
        {
            var p = Path.Combine(TestCode.BaseDir, $@"IxvonoSystemOptions.xlsx");
            var @object = ExcelUtils.ExcelFileToObject<IxvonoSystemOptions>(p);
            // The flag passed to Load is true only when the process runs on macOS.
            @object.Load(OperatingSystem.IsMacOS());
            return @object;
        }

        #endregion

        /// <summary>
        /// Pass-through Orleans codec and copier that accepts every type. DeepCopy returns the same
        /// reference, ReadValue returns null and WriteField writes nothing, so values are shared
        /// between caller and grain instead of being copied.
        /// </summary>
        internal sealed class CustomOrleansSerializer : IGeneralizedCodec, IFieldCodec, IGeneralizedCopier, IDeepCopier, ITypeFilter
        {
            public object DeepCopy(object input, CopyContext context)
            {
                return input;
            }

            bool IGeneralizedCodec.IsSupportedType(Type type)
            {
                return true;
            }

            bool IGeneralizedCopier.IsSupportedType(Type type)
            {
                return true;
            }

            public bool? IsTypeAllowed(Type type)
            {
                return true;
            }

            object IFieldCodec.ReadValue<TInput>(ref Reader<TInput> reader, Orleans.Serialization.WireProtocol.Field field)
            {
                return null;
            }

            void IFieldCodec.WriteField<TBufferWriter>(ref Writer<TBufferWriter> writer, uint fieldIdDelta, Type expectedType, object value)
            {
            }
        }
    }
}
