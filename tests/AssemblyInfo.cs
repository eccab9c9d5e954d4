using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The game keeps its state in singletons and statics, as Unity does: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestRun
{
    // Each run starts on an empty persistent-data folder (PlayerPrefs, downloaded game files).
    [ModuleInitializer]
    internal static void FreshPersistentData()
    {
        string path = Path.Combine(Path.GetTempPath(), "SpeedRunning-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", path);
    }
}
