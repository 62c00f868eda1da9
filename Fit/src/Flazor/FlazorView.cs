/*
 * Base Blazor component that registers with the state-manager grain when it initializes. Once
 * registered, the grain can write state into its properties and ask it to re-render; it
 * unregisters when disposed. It also runs keyed timers whose callbacks pause the timer while
 * running and stop re-arming after disposal. A static Dispatch lets only one action run at a time
 * across all views.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Orleans;
using Fit.Base.Services;
using NLog;

namespace Fit.Flazor
{
    public abstract class FlazorView : ComponentBase, IStateListener, IAsyncDisposable
    {
        /// <summary>
        /// Static, so every FlazorView instance shares it; Dispatch uses it as a non-blocking gate.
        /// </summary>
        private static readonly SemaphoreSlim semaphore = new(1, 1);

        private IStateManagerGrain stateManager;

        [Inject] public IGrainFactory GrainFactory { get; set; }
        [Inject] public IJSRuntime JSRuntime { get; set; }

        [Parameter] public Guid StepComponentId { get; set; }

        [Inject] public TranslationService T { get; set; }

        protected Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly CancellationTokenSource disposed = new();

        readonly Dictionary<object, Timer> timers = new();

        protected static async Task Dispatch(Func<Task> action)
        {
            // Zero timeout: if a Dispatch is already running in any view, this action is skipped
            // rather than queued.
            if (!await semaphore.WaitAsync(0))
                return;

            try
            {
                await action();
            }
            finally
            {
                semaphore.Release();
            }
        }

        protected virtual void OnDispose()
        {
        }

        protected virtual Task OnDisposeAsync()
        {
            return Task.CompletedTask;
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            stateManager = GrainFactory.GetGrain<IStateManagerGrain>(0);
            // Registering makes the grain copy existing states into matching properties before
            // OnSetupAsync runs.
            await stateManager.Register(this);
            await OnSetupAsync();
        }

        protected virtual Task OnSetupAsync()
        {
            return Task.CompletedTask;
        }

        protected void StartTimer(object timerKey, TimeSpan dueTime, TimeSpan period, Func<Task> callback)
        {
            var timer = new Timer(async (_) =>
            {
                try
                {
                    if (disposed.IsCancellationRequested) return;
                    if (timers.TryGetValue(timerKey, out var thisTimer))
                    {
                        // Suspends the timer while the callback runs, so a slow callback cannot
                        // overlap the next tick; the finally block restores dueTime and period.
                        thisTimer.Change(Timeout.Infinite, Timeout.Infinite);
                        try
                        {
                            await callback.Invoke();
                        }
                        finally
                        {
                            if (!disposed.IsCancellationRequested)
                            {
                                thisTimer.Change(dueTime, period);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(dueTime, period);
            timers[timerKey] = timer;
        }

        protected void StopTimer(object timerKey)
        {
            if (timers.TryGetValue(timerKey, out var timer))
            {
                timer.Dispose();
                timers.Remove(timerKey);
            }
        }

        Task IStateListener.Render()
        {
            // InvokeAsync runs StateHasChanged on the component's renderer context, because the
            // grain calls Render from outside it.
            return InvokeAsync(StateHasChanged);
        }

        async ValueTask IAsyncDisposable.DisposeAsync()
        {
            // Cancelled first, so timer callbacks that fire during disposal return early and do
            // not re-arm.
            disposed.Cancel();
            if (stateManager != null)
            {
                await stateManager.Unregister(this);
            }
            foreach (var timer in timers)
            {
                timer.Value.Dispose();
            }
            timers.Clear();
            OnDispose();
            await OnDisposeAsync();
        }
    }
}
