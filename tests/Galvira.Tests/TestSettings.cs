using Xunit;

// The Android stand-in keeps one device (activity stack, preferences, Bluetooth) for the process, as a phone does:
// tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
