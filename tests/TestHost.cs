using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Deactivation.Tests
{
    /// <summary>
    /// Runs the tests as on the Windows host the code is written for: an x86 processor
    /// architecture and a registry of their own, in a new folder for each run. Each test starts
    /// with no licensing keys.
    /// </summary>
    public abstract class TestHost
    {
        static TestHost()
        {
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "x86");
            string registry = Path.Combine(Path.GetTempPath(), "registry-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(registry);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        protected TestHost()
        {
            Registry.LocalMachine.CreateSubKey("SOFTWARE").Close();
            foreach (string key in new[] { @"SOFTWARE\ZalriLio", @"SOFTWARE\Thingummy Software" })
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
            Registry.ClassesRoot.DeleteSubKeyTree("CLSID", false);
        }
    }
}
