using Xunit;

// The tests share the event mode, the logger and loopback ports, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
