using Xunit;

// The libraries keep singletons (device list, message queue) and the tests use fixed ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
