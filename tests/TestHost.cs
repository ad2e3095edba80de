using System;
using System.IO;
using Microsoft.Win32;
using Xunit;
using ZalriLio.Licensing.Client;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Deactivation.Tests
{
    /// <summary>
    /// Runs the tests as on the Windows host the code is written for: an x86 processor
    /// architecture and a registry of their own, in a new folder for each run. Each test starts
    /// with no licensing keys and no licence files of the test products.
    /// </summary>
    public abstract class TestHost : IDisposable
    {
        internal const string Product = "test product";
        internal const int ProductCode = 7;
        internal const string ClassId = "{11111111-2222-3333-4444-555555555555}";
        internal const string Location = "Blob2";
        // Another machine's hash, in digits only, since Mono's registry gives key names in lower case.
        internal const string OtherMachine = "1234-5678-9006-9531";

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
            DeleteLicenceFiles();
        }

        public void Dispose()
        {
            DeleteLicenceFiles();
        }

        private static void DeleteLicenceFiles()
        {
            foreach (string file in Directory.GetFiles(Licensing.CreateLicenseDirectory(), Product + "*"))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A serial number of the new format with its checksum.
        /// </summary>
        internal static string Serial(string strStart)
        {
            return strStart + "-" + ZalriLio.Licensing.Client.ServerComms.Utils.CRC16(strStart).ToString("X4");
        }

        /// <summary>
        /// Registers a serial number for a product version as an activation does.
        /// </summary>
        internal static void RegisterSerial(string strProduct, string strVersion, string strSerial)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\" + Licensing.BASE_KEY + @"\" + strProduct + @"\" + strVersion, "Serial number", strSerial);
        }

        internal static Licence InstallAndStart()
        {
            Licence.InitializeAtInstall(Product, ProductCode, 1, 0, ClassId, Location);
            return Licence.GetLicence(ProductCode, Product, 1, 0, Location);
        }
    }
}
