// The library keeps process-wide state (Settings.Default, Lang.Current), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
