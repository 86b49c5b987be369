using Xunit;

// The parts keep process-wide state (SR's strings, MeteorService.Instance, PluginConfig), so the
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
