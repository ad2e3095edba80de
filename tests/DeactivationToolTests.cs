/*
 * These tests run the deactivation tool's Main in-process and check what it prints, as well as the
 * registry and licence-file state it leaves behind. Run swaps Console.Out for a StringWriter so
 * each test can assert on the printed text. A missing serial number or an extra argument gives the
 * usage text. Deactivating a registered serial removes only that serial's registration and licence
 * file, while other products and the hidden trial record are left alone. A serial that is not
 * registered fails and leaves the existing registration in place.
 */
using System;
using System.IO;
using Microsoft.Win32;
using ZalriLio.Licensing.Client;
using Xunit;

namespace Deactivation.Tests
{
    public class DeactivationToolTests : TestHost
    {
        /// <summary>
        /// Runs the tool's Main with the given arguments and gives what it printed.
        /// </summary>
        private static string Run(params string[] args)
        {
            // The current writer is kept so that the finally block can put it back; otherwise
            // later tests would print into this test's buffer.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The tool's Main is the entry point of the assembly that holds Licence. Its
                // string[] parameter is passed as the single element of the object[] that Invoke
                // expects.
                typeof(Licence).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void WithoutASerialNumberItPrintsItsUsage()
        {
            Assert.Contains("Usage:", Run());
            // A valid serial followed by one more argument also gives the usage text.
            Assert.Contains("Usage:", Run(Serial("123-456-123456"), "more"));
        }

        [Fact]
        public void ItRemovesTheRegistrationsOfTheSerialNumber()
        {
            string serial = Serial("123-456-123456"), other = Serial("654-321-654321");
            InstallAndStart();
            RegisterSerial(Product, "1.0", serial);
            RegisterSerial("other product", "1.0", other);
            // The licence file sits where the licensing code itself places it, so the test can
            // check that the tool deletes the right file.
            string file = Path.Combine(Licensing.CreateLicenseDirectory(), Licensing.LicenseFileNameS(null, Product, 1, 0));
            File.WriteAllText(file, "<activationresponse/>");

            // The request to the server can't be signed here, so the tool reports a failure once
            // the registrations on this machine are gone.
            Assert.Contains("Deactivation failed", Run(serial));
            // The serial value under this product's 1.0 key is gone, and so is the licence file.
            Assert.Null(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZalriLio\Licensing\" + Product + @"\1.0", "Serial number", null));
            Assert.False(File.Exists(file));
            // Only the registrations of the given serial are touched, and the trial record still
            // reads as in trial.
            Assert.Equal(other, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZalriLio\Licensing\other product\1.0", "Serial number", null));
            Assert.Equal(TrialStatus.InTrial, Licence.GetLicence(ProductCode, Product, 1, 0, Location).TrialStatus);
        }

        [Fact]
        public void AnUnknownSerialNumberFails()
        {
            RegisterSerial(Product, "1.0", Serial("654-321-654321"));
            // The registered serial differs from the one passed in, so nothing matches, the tool
            // reports failure and the registration is left as it was.
            Assert.Contains("Deactivation failed", Run(Serial("123-456-123456")));
            Assert.NotNull(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZalriLio\Licensing\" + Product + @"\1.0", "Serial number", null));
        }
    }
}
