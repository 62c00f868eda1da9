/*
 * Holds one state object per type in a single grain and pushes it into registered listeners.
 * ChangeState applies a function to the current state, creating the state on first use. When the
 * result differs by default equality, it stores the result and writes it into each listener's
 * first readable and writable property of exactly that type, then asks that listener to render.
 * Register copies every existing state into the new listener without rendering.
 */
using System;
using System.Threading.Tasks;
using Orleans;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fit.Flazor
{
    public interface IStateManagerGrain : IGrainWithIntegerKey
    {
        Task ChangeState<TState>(Func<TState, TState> func);
        Task Register(IStateListener listener);
        Task Unregister(IStateListener listener);
        Task<TState> GetState<TState>();
    }

    public class StateManagerGrain : FlazorGrain, IStateManagerGrain
    {
        /// <summary>
        /// A HashSet, so registering the same listener twice has no effect; equality follows the
        /// listener's Equals and GetHashCode.
        /// </summary>
        private readonly HashSet<IStateListener> listeners = new ();
        private readonly Dictionary<object, PropertyInfo> statePropertyPerListener = new ();
        private readonly Dictionary<Type, object> states = new ();

        async Task IStateManagerGrain.ChangeState<TState>(Func<TState, TState> func)
        {
            var stateType = typeof(TState);
            DoEnsureState(stateType);
            var currentState = (TState) states[stateType];
            var newState = func.Invoke(currentState);
            // For reference types without an Equals override this compares references, so a
            // function that mutates and returns the same instance notifies no listener.
            if (!EqualityComparer<TState>.Default.Equals(currentState, newState))
            {
                states[stateType] = newState;
                foreach (var listener in listeners)
                {
                    // Listeners are updated one after another, and each render is awaited before
                    // the next listener.
                    await DoUpdateStates(listener, stateType, true);
                }
            }
        }

        Task<TState> IStateManagerGrain.GetState<TState>()
        {
            var stateType = typeof(TState);
            DoEnsureState(stateType);
            return Task.FromResult((TState) states[stateType]);
        }



        async Task IStateManagerGrain.Register(IStateListener listener)
        {
            if(!listeners.Contains(listener))
            {
                listeners.Add(listener);
                // A new listener receives all existing states at once but is not rendered, since
                // render stays false.
                await DoUpdateStates(listener);
            }
        }
        Task IStateManagerGrain.Unregister(IStateListener listener)
        {
            if (listeners.Contains(listener))
            {
                listeners.Remove(listener);
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// Lazily creates a state: the first public constructor is called with each parameter's
        /// declared default value, or its type's default when it declares none; a type without a
        /// public constructor starts as null.
        /// </summary>
        private void DoEnsureState(Type stateType)
        {
            if (!states.ContainsKey(stateType))
            {
                var constructor = stateType.GetConstructors().FirstOrDefault();
                if (constructor != null)
                {
                    // For example, a constructor (int count, string name = "x") receives 0 and
                    // "x", and a string parameter with no default receives null.
                    var parameters = constructor.GetParameters().Select(x => x.HasDefaultValue ? x.DefaultValue : x.ParameterType.IsValueType ? Activator.CreateInstance(x.ParameterType) : null).ToArray();
                    states[stateType] = Activator.CreateInstance(stateType, parameters);
                }
                else
                {
                    // No public constructor: nothing can be built, so the first transition gets null.
                    states[stateType] = null;
                }
            }
        }
        private PropertyInfo DoFindStateProperty(object target, Type stateType)
        {
            if (!statePropertyPerListener.TryGetValue(target, out var statePropertyInfo))
            {
                // Matches on exact type, so a property declared as a base class or interface of
                // the state type is not found.
                statePropertyInfo = target.GetType().GetProperties().Where(x => x.CanRead && x.CanWrite && x.PropertyType == stateType).FirstOrDefault();
            }
            return statePropertyInfo;
        }
        private async Task DoUpdateStates(IStateListener listener, Type stateType = null, bool render = false)
        {
            switch (stateType)
            {
                case not null:
                {
                    var propertyInfo = DoFindStateProperty(listener, stateType);
                    // The state is looked up by the property's type, which equals stateType after
                    // the exact match above.
                    if (propertyInfo != null && states.TryGetValue(propertyInfo.PropertyType, out var state))
                    {
                        propertyInfo.SetValue(listener, state);
                        if (render)
                        {
                            await listener.Render();
                        }
                    }

                    break;
                }
                default:
                {
                    foreach (var stateAndType in states)
                    {
                        // Matches on the stored object's runtime type rather than the dictionary
                        // key, so a null state never matches a property.
                        var property = listener.GetType().GetProperties()
                            .Where(x => x.CanRead && x.CanWrite && x.PropertyType == stateAndType.Value?.GetType())
                            .FirstOrDefault();
                        if (property != null && states.TryGetValue(property.PropertyType, out var state))
                        {
                            property.SetValue(listener, state);
                            if (render)
                            {
                                await listener.Render();
                            }
                        }
                    }

                    break;
                }
            }
        }
    }
}
