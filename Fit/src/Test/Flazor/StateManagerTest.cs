/*
 * Runs a StateManagerGrain through ChangeState with New, which sets Count 0, then with Inc, which
 * raises it to 1, and checks that GetState returns a TestState whose Count is 1.
 */
using Fit.Base;
using Fit.Flazor;

namespace Fit.Test.Flazor;

public class StateManagerTest
{
    class TestState
    {
        public int Count { get; }

        private TestState(int s) => Count = s;

        public static TestState New(TestState _) => new(0);
        public static TestState Inc(TestState s) => new(s.Count + 1);
    }

    [Fact]
    public async Task Test()
    {
        var mock = new MockRunner();
        await mock.ExecuteAsync(async sp =>
        {
            var manager = sp.GetRequiredService<IAdvancedGrainFactory>()
                .GetGrain<IStateManagerGrain>(0);
            // New ignores its argument, so receiving null for a missing entry is harmless.
            await manager.ChangeState<TestState>(TestState.New);
            await manager.ChangeState<TestState>(TestState.Inc);
            TestState state = await manager.GetState<TestState>();
            Assert.Equal(1, state.Count);
        });
    }
}
