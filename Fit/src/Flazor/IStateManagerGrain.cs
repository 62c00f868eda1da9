namespace Fit.Flazor;

/// <summary>
/// Grain interface addressed by an integer key; the test uses key 0, so every caller using the same
/// key shares one state map.
/// </summary>
public interface IStateManagerGrain : IGrainWithIntegerKey
{
    /// <summary>
    /// Register a state listener.
    /// </summary>
    /// <param name="listener">the listener</param>
    Task Register(IStateListener listener);

    /// <summary>
    /// Unregister a state listener.
    /// </summary>
    /// <param name="listener">the listener</param>
    Task Unregister(IStateListener listener);

    /// <summary>
    /// change the state.
    /// </summary>
    /// <typeparam name="TState">The type of state.</typeparam>
    /// <param name="transition">The state transition.</param>
    /// <returns>A task to execute.</returns>
    Task ChangeState<TState>(Func<TState, TState> transition) where TState : class;

    /// <summary>
    /// Get the current state.
    /// </summary>
    /// <typeparam name="TState">The type of state.</typeparam>
    /// <returns>A task to execute.</returns>
    Task<TState> GetState<TState>() where TState : class;
}
