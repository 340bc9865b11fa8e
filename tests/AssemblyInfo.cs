// The app's user is one process-wide singleton and the device has one UI thread, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
