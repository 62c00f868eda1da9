/*
 * Runs a background polling loop, keyed by output profile, that takes confirmed order envelopes
 * for that profile from a LiteDB collection and passes each to the processor of the matching
 * catalog output profile. Start launches the loop. Each pass reads catalog and availability state
 * from the facade, processes the envelopes one by one, and writes each back. Passes are spaced one
 * second apart.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Data;
using Fit.Flazor;
using LiteDB;
using NLog;
using Orleans;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderEnvelopeProcessor
{
    public class OrderEnvelopeProcessorByOutputProfile : FlazorGrain, IOrderEnvelopeProcessorByOutputProfile
    {
        private AppFacade facade;
        private IDatabaseContext databaseContext;
        private System.IServiceProvider sp;
        /// <summary>
        /// Set once the loop has been launched, so later Start calls on this instance do not launch
        /// another.
        /// </summary>
        private bool started;

        public OrderEnvelopeProcessorByOutputProfile(AppFacade facade, IDatabaseContext databaseContext, System.IServiceProvider sp)
        {
            this.facade = facade;
            this.databaseContext = databaseContext;
            this.sp = sp;
        }

        Task IOrderEnvelopeProcessorByOutputProfile.Start()
        {
            if (!started)
            {
                // The loop is not awaited: Start returns at once, and the loop has no exit
                // condition.
                _ = Task.Run(async () =>
                {
                    // The grain's string key is the output profile id used to filter envelopes.
                    var thisOutputProfileId = this.GetPrimaryKeyString();

                    while (true)
                    {
                        try
                        {
                            // State is read again on every pass, so changes show up on the next
                            // poll.
                            var catalog = await facade.GetState<Domain.Catalog.CatalogData>();
                            var outputProfileAvailability = await facade.GetState<Domain.Catalog.Entities.OutputProfileAvailability>();

                            var col = databaseContext.Database.GetCollection<Domain.Orders.OrderEnvelope>();
                            var envelopes = col.Find(x => x.OutputProfileId == thisOutputProfileId && x.Status == Domain.Orders.OrderEnvelopeStatus.Confirmed).ToList();

                            foreach (var envelope in envelopes)
                            {
                                try
                                {
                                    // First throws if no catalog profile id matches
                                    // case-insensitively; the catch below records that as the
                                    // envelope's error and leaves its status Confirmed.
                                    catalog.OutputProfiles.First(x => StringUtils.SafeEquals(x.Id, envelope.OutputProfileId, StringComparison.OrdinalIgnoreCase)).GetOrderEnvelopeProcessor(sp)
                                        .Process(envelope, catalog, outputProfileAvailability);
                                    envelope.Status = Domain.Orders.OrderEnvelopeStatus.Processed;
                                }
                                catch (Exception ex)
                                {
                                    var logger = LogManager.GetCurrentClassLogger();
                                    logger.Error(ex);
                                    envelope.Error = ex.ToString();
                                }
                                finally
                                {
                                    // Saves the envelope after both success and failure.
                                    col.Upsert(envelope.Id, envelope);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            var logger = LogManager.GetCurrentClassLogger();
                            logger.Error(ex);
                        }
                        finally
                        {
                            // Runs even after a failed pass, so retries also wait one second.
                            await Task.Delay(1000);
                        }
                    }

                });

                started = true;
            }

            return Task.CompletedTask;
        }
    }
}
