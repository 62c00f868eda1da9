/*
 * Hands subclasses Orleans grains resolved from the service provider, and forwards state reads,
 * state changes and listener registration to the state-manager grain with integer key 0.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Orleans;

namespace Fit.Flazor
{
    public abstract class Facade
    {
        private readonly IServiceProvider sp;

        protected Facade(IServiceProvider sp)
        {
            this.sp = sp;
        }
       
        /// <summary>
        /// Resolved again on every access; because the key is fixed, every Facade reaches the same
        /// state-manager grain.
        /// </summary>
        public IStateManagerGrain StateManager { get { return GetGrain<IStateManagerGrain>(); } }

        protected T GetGrain<T>() where T : IGrainWithIntegerKey
        {
            // With key 0 fixed, all calls for a given interface T reach one grain.
            return sp.GetRequiredService<IGrainFactory>().GetGrain<T>(0);
        }

        public Task ChangeState<TState>(Func<TState, TState> function)
        {
            return StateManager.ChangeState<TState>(function);
        }
        public Task<TState> GetState<TState>()
        {
            return StateManager.GetState<TState>();
        }
        public Task Register(IStateListener stateListener)
        {
            return StateManager.Register(stateListener);
        }
        public Task Unregister(IStateListener stateListener)
        {
            return StateManager.Unregister(stateListener);
        }
    }
}
