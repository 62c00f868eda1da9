/*
 * Runs the connection or disconnection steps of a media source as a nested flow, then moves
 * forward or back depending on how that flow ends. The source is the one given at construction, or
 * else the one selected in State. With no source, or with no steps, the step moves forward at
 * once. It is not shown when stepping back.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Application.OrderCreator;
using Fit.ZenmeNix.Application.UserInterface;
using Fit.ZenmeNix.Application.UserInterface.Flows;
using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Application.UserInterface.Subflows.MediaSources;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Catalog.Entities.Products;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface.Steps
{
    public class ConnectOrDisconnectMediaSourceStep : ExecuteTaskStep
    {
        private MediaSource fMediaSource;
        private bool fConnect;

        public ConnectOrDisconnectMediaSourceStep(MediaSource mediaSource, bool connect)
        {
            fMediaSource = mediaSource;
            fConnect = connect;
        }

        public override Task<bool> DisplayGoingBackward(AppFacade facade)
        {
            return Task.FromResult(false);
        }

        protected override async Task Execute(AppFacade facade)
        {
            State state = await facade.GetState<State>();
            // A null constructor argument falls back to the media source currently selected in
            // State.
            var mediaSource = fMediaSource ?? state.SelectedMediaSource;
            if (mediaSource != null)
            {
                var stepList = fConnect ? mediaSource.GetConnectionSteps() : mediaSource.GetDisconnectionSteps();
                if (stepList.Any())
                {
                    var flow = new RelayFlow(stepList.ToArray());
                    // The callback runs when the nested flow ends: a completed flow advances the
                    // outer flow, and an abandoned one returns it to the previous step.
                    await facade.UserInterface.OpenFlow(flow, null, async (response) =>
                    {
                        if (response.Completed)
                        {
                            await facade.UserInterface.NextStep();
                        }
                        else
                        {
                            await facade.UserInterface.PreviousStep();
                        }
                    });
                    // Returning here leaves the outer flow where it is, because the callback above
                    // moves it on.
                    return;
                }
            }
            await facade.UserInterface.NextStep();
        }
    }
}
