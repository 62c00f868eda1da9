/*
 * Keeps a versioned map from state type to state object in Orleans persistent storage and pushes
 * snapshots of it to registered listeners. The first Register starts a one-second timer whose
 * ticks run Publish, which sends the current version and map to every listener; the Unregister
 * that leaves no listeners stops the timer and requests deactivation. ChangeState applies a
 * caller's transition to one type's entry, raises the version by one and writes the whole state.
 */
using Orleans.Runtime;

namespace Fit.Flazor;

public class StateManagerGrain(
    IPersistentState<StateManagerGrain.State> persistentState
) : Grain, IStateManagerGrain, IDisposable
{
    static readonly TimeSpan StateExpiry = TimeSpan.FromMinutes(400);

    public class State
    {
        public int Version { get; set; } = -1;
        public Dictionary<Type, object> StateMap { get; set; } = [];
    }

    IPersistentState<State> PersistentState { get; } = persistentState;
    List<IStateListener> Listeners { get; } = [];
    IDisposable? Timer { get; set; } = null!;

    public Task Register(IStateListener listener)
    {
        Listeners.Add(listener);
        // Created only when no timer exists, so the first tick comes 100 ms after the first
        // registration and later registrations reuse it.
        Timer ??= RegisterTimer(async _ => await this.Publish(), null,
            TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
        return Task.CompletedTask;
    }

    public Task Unregister(IStateListener listener)
    {
        Listeners.Remove(listener);
        if (Listeners.Count == 0)
        {
            Timer?.Dispose();
            Timer = null;
            DeactivateOnIdle();
        }
        return Task.CompletedTask;
    }

    public async Task ChangeState<TState>(Func<TState, TState> stateChange)
        where TState : class
    {
        var version = PersistentState.State.Version;
        var type = typeof(TState);
        var oldState = PersistentState.State.StateMap
            .TryGetValue(type, out var state) ? (TState?)state : null;
        // With no entry for the type, the transition receives null; a null result removes the
        // entry. Either way, version 4 becomes 5.
        var newState = stateChange(oldState!);
        if (newState != null)
        {
            PersistentState.State.StateMap[type] = newState;
        }
        else
        {
            PersistentState.State.StateMap.Remove(type);
        }
        PersistentState.State.Version = version + 1;
        await PersistentState.WriteStateAsync();
    }

    public Task<TState> GetState<TState>() where TState : class
    {
        var type = typeof(TState);
        // Throws KeyNotFoundException when no state of this type is stored.
        return Task.FromResult((TState)PersistentState.State.StateMap[type]);
    }

    public async Task Publish()
    {
        PublishContext context = new(
            Version: PersistentState.State.Version,
            StateMap: PersistentState.State.StateMap
        );
        // Loops over a copy, so changes to Listeners while a publish is awaited do not affect this
        // pass.
        foreach (var listener in Listeners.ToList())
        {
            await listener.Publish(context);
        }
    }

    public override Task OnActivateAsync(CancellationToken ct)
    {
        // Asks the runtime to keep this activation for at least StateExpiry.
        DelayDeactivation(StateExpiry);
        return Task.CompletedTask;
    }

    public override Task OnDeactivateAsync(DeactivationReason reason, CancellationToken ct)
    {
        return Task.CompletedTask;
    }

    void IDisposable.Dispose()
    {
        Listeners.Clear();
        Timer?.Dispose();
        Timer = null;
        GC.SuppressFinalize(this);
    }
}
