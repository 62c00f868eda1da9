/*
 * Disconnects the previously confirmed media source when that source requires disconnection, and
 * moves straight forward otherwise. It is not shown when stepping back.
 */
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class DisconnectPreviousMediaSourceStep : ExecuteTaskStep
    {
        public override Task<bool> DisplayGoingBackward(AppFacade facade)
        {
            return Task.FromResult(false);
        }

        protected override async Task Execute(AppFacade facade)
        {
            State state = await facade.GetState<State>();
            var mediaSource = state.PreviousSelectedMediaSource;
            // A null previous source, or one that needs no disconnection, skips the nested flow.
            if (mediaSource != null && mediaSource.RequiresDisconnection)
            {
                // The nested flow first stores the selection and stops loading, then runs the
                // source's disconnection steps; the order of this list is the order in which they
                // run.
                List<Step> stepList = new List<Step> {
                    new ConfirmLoadingMediaFilesStep(),
                    new ConnectOrDisconnectMediaSourceStep(mediaSource, connect: false)
                };
                var flow = new RelayFlow(stepList.ToArray());
                // When the nested flow ends, a completed flow advances the outer flow, and an
                // abandoned one sends it back a step.
                await facade.UserInterface.OpenFlow(flow, null, (response) =>
                {
                    if (response.Completed)
                    {
                        facade.UserInterface.NextStep();
                    }
                    else
                    {
                        facade.UserInterface.PreviousStep();
                    }
                });
            }
            else
            {
                await facade.UserInterface.NextStep();
            }
        }
    }
}
