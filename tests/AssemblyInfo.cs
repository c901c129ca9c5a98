using Xunit;

// The stand-in engine is one loop with static state, as the engine is: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
