/*
 * These tests cover the trial record's lifecycle. InitializeAtInstall writes a hidden record and
 * GetLicence reads it back, deriving the trial status, the days left and the extension flag. The
 * tests check the fresh trial, reinstalls that keep the first record, expiry with the default and
 * with a longer trial length, fixed expiry dates, and the cases the code treats as tampering. They
 * also cover argument bounds, the one-time extension phrase, records kept for other machines'
 * hashes, and how registered serials are grouped into products. SetFirstUsed moves a record's
 * first-use date so that time can pass within a test.
 */
using System;
using System.Reflection;
using Microsoft.Win32;
using ZalriLio.Licensing.Client;
using Xunit;

namespace Deactivation.Tests
{
    public class LicenceTests : TestHost
    {
        [Fact]
        public void InstallThenStartGivesAFourteenDayTrial()
        {
            Licence lic = InstallAndStart();

            Assert.Equal(TrialStatus.InTrial, lic.TrialStatus);
            Assert.Equal(14, lic.DaysLeftInTrial);
            Assert.False(lic.Activated);
            // The machine hash stored in a fresh record passes the same checksum test as any other
            // hash.
            Assert.True(Licensing.IsValidMachineHash(lic.MachineHash));
        }

        [Fact]
        public void InstallingAgainKeepsTheFirstRecord()
        {
            // The first extension succeeds. The reinstalls below must not undo it, which shows
            // that the existing record is kept instead of being rewritten.
            Assert.True(InstallAndStart().ExtendTrial());

            Licence.InitializeAtInstall(Product, ProductCode, 1, 0, ClassId, Location);
            Assert.True(Licence.GetLicence(ProductCode, Product, 1, 0, Location).Extended);

            // Without the class id key, the hidden record itself is kept.
            Registry.ClassesRoot.DeleteSubKeyTree("CLSID");
            // This reinstall runs after the class id key was removed and still finds the extended
            // record.
            Licence.InitializeAtInstall(Product, ProductCode, 1, 0, ClassId, Location);
            Assert.True(Licence.GetLicence(ProductCode, Product, 1, 0, Location).Extended);
        }

        [Fact]
        public void TrialExpiresAfterItsDays()
        {
            // The first use is set to 14 days and 23 hours ago. With a 28-day trial, 28 minus
            // 14.96 days leaves 13 whole days. With the default 14-day trial, the same record
            // reads as expired.
            SetFirstUsed(InstallAndStart(), DateTime.UtcNow.AddDays(-15).AddHours(1));
            Licence lic = Licence.GetLicence(ProductCode, Product, 1, 0, Location, 28);
            Assert.Equal(TrialStatus.InTrial, lic.TrialStatus);
            Assert.Equal(13, lic.DaysLeftInTrial);

            Assert.Equal(TrialStatus.Expired, Licence.GetLicence(ProductCode, Product, 1, 0, Location).TrialStatus);
        }

        [Fact]
        public void FixedExpiryEndsTheTrialAndTooFarAnExpiryIsTampering()
        {
            // A fixed expiry one day in the past ends the trial even though the record was just
            // created.
            Licence.InitializeAtInstall(Product, ProductCode, 1, 0, ClassId, Location, DateTime.UtcNow.AddDays(-1));
            Assert.Equal(TrialStatus.Expired, Licence.GetLicence(ProductCode, Product, 1, 0, Location).TrialStatus);

            // Version 2.0 gets its own record and class id. An expiry 200 days ahead is more than
            // the code accepts, so the record counts as tampered.
            Licence.InitializeAtInstall(Product, ProductCode, 2, 0, "{22222222-2222-3333-4444-555555555555}", Location, DateTime.UtcNow.AddDays(200));
            Assert.Equal(TrialStatus.Tampered, Licence.GetLicence(ProductCode, Product, 2, 0, Location).TrialStatus);
        }

        [Fact]
        public void TamperingIsNoticed()
        {
            // No hidden record at all.
            Assert.Equal(TrialStatus.Tampered, Licence.GetLicence(ProductCode, Product, 1, 0, Location).TrialStatus);

            InstallAndStart();
            // A record read for another product code, or looked for under another location.
            Assert.Equal(TrialStatus.Tampered, Licence.GetLicence(ProductCode + 1, Product, 1, 0, Location).TrialStatus);
            Assert.Equal(TrialStatus.Tampered, Licence.GetLicence(ProductCode, Product, 1, 0, "Blob3").TrialStatus);

            // A date after now means the clock was put back.
            SetFirstUsed(Licence.GetLicence(ProductCode, Product, 1, 0, Location), DateTime.UtcNow.AddDays(1));
            Assert.Equal(TrialStatus.Tampered, Licence.GetLicence(ProductCode, Product, 1, 0, Location).TrialStatus);
        }

        [Fact]
        public void ArgumentsAreBounded()
        {
            InstallAndStart();
            // The trial length must lie between 14 and 28 days, since 13 and 29 both throw and 28
            // works elsewhere. A product code of 1000 and a 256-character product name are also
            // rejected.
            Assert.Throws<ArgumentOutOfRangeException>(() => Licence.GetLicence(ProductCode, Product, 1, 0, Location, 13));
            Assert.Throws<ArgumentOutOfRangeException>(() => Licence.GetLicence(ProductCode, Product, 1, 0, Location, 29));
            Assert.Throws<ArgumentOutOfRangeException>(() => Licence.GetLicence(1000, Product, 1, 0, Location));
            Assert.Throws<ArgumentOutOfRangeException>(() => Licence.GetLicence(ProductCode, new string('x', 256), 1, 0, Location));
            // A null product name throws ArgumentNullException rather than a range error.
            Assert.Throws<ArgumentNullException>(() => Licence.InitializeAtInstall(null, ProductCode, 1, 0, ClassId, Location));
        }

        [Fact]
        public void TrialIsExtendedOnceWithTheExtensionPhrase()
        {
            Licence lic = InstallAndStart();
            // The extension phrase goes where a serial number would, and DoActivation extends the
            // trial instead of contacting a server.
            lic.SerialNumber = Licensing.I_NEED_MORE_TIME;
            lic.DoActivation();
            Assert.True(lic.IsExtended());

            // Reading the record again confirms that the extension was saved, not just set on the
            // object in memory.
            lic = Licence.GetLicence(ProductCode, Product, 1, 0, Location);
            Assert.True(lic.Extended);
            lic.SerialNumber = Licensing.I_NEED_MORE_TIME;
            // A second extension is refused, and the message is the TRIAL_NOT_EXTENDED resource
            // text.
            ActivationException e = Assert.Throws<ActivationException>(() => lic.DoActivation());
            Assert.Equal(ClientResources.TRIAL_NOT_EXTENDED, e.Message);
        }

        [Fact]
        public void TrialsOfAllMachinesAreExtended()
        {
            InstallAndStart();
            // A record for a second machine is created first, so that extending for all machines
            // covers two records.
            RemoteLicence.GetLicenseForMachineHash(OtherMachine, ProductCode, Product, 1, 0, Location);

            Assert.True(RemoteLicence.ExtendTrialForAllMachines(ProductCode, Product, 1, 0, Location));
            Assert.True(Licence.GetLicence(ProductCode, Product, 1, 0, Location).Extended);
            Assert.True(Licence.GetLicence(OtherMachine, ProductCode, Product, 1, 0, Location).Extended);
            // Once every record is already extended, the call returns false.
            Assert.False(RemoteLicence.ExtendTrialForAllMachines(ProductCode, Product, 1, 0, Location));
        }

        [Fact]
        public void LicencesAreKeptForOtherMachinesHashes()
        {
            InstallAndStart();
            // This hash gives null rather than a new record.
            Assert.Null(RemoteLicence.GetLicenseForMachineHash("1234-5678-9ABC-0000", ProductCode, Product, 1, 0, Location));

            // A usable hash gets a fresh in-trial record of its own.
            Licence lic = RemoteLicence.GetLicenseForMachineHash(OtherMachine, ProductCode, Product, 1, 0, Location);
            Assert.Equal(OtherMachine, lic.MachineHash);
            Assert.Equal(TrialStatus.InTrial, lic.TrialStatus);
            // The record for that hash is stored under its own hidden key, as a value named by the
            // location.
            Assert.NotNull(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\" + Licence.GetHiddenKeyName(OtherMachine, Product, 1, 0), Location, null));
        }

        [Fact]
        public void RegisteredProductsAreListedBySerialNumber()
        {
            string first = Serial("111-222-333333"), second = Serial("444-555-666666");
            RegisterSerial("product a", "1.0", first);
            RegisterSerial("product a", "2.1", first);
            RegisterSerial("product b", "3.0", first);
            RegisterSerial("product b", "4.0", second);

            // Four registrations use two serials, so the dictionary has two keys. The first serial
            // maps to three product versions and the second to one.
            var all = Licensing.DictGetAllRegisteredProducts(true);
            Assert.Equal(2, all.Count);
            Assert.Equal(new[] { "product a 1.0", "product a 2.1", "product b 3.0" }, Describe(all[first]));
            Assert.Equal(new[] { "product b 4.0" }, Describe(all[second]));

            // With versions off, only the requested serial is listed. Each product appears once
            // with both versions set to -1, so product a's 1.0 and 2.1 merge into one entry.
            var withoutVersions = Licensing.DictGetRegisteredProducts(first, false);
            Assert.Equal(new[] { first }, withoutVersions.Keys);
            Assert.Equal(new[] { "product a -1.-1", "product b -1.-1" }, Describe(withoutVersions[first]));
        }

        /// <summary>
        /// Each product becomes "name major.minor", and the strings are sorted so the asserts do
        /// not depend on listing order.
        /// </summary>
        private static string[] Describe(System.Collections.Generic.IList<Licence.Product> products)
        {
            string[] result = new string[products.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = products[i].ProductName + " " + products[i].LicenseMajorVersion + "." + products[i].LicenseMinorVersion;
            }
            Array.Sort(result);
            return result;
        }

        private static void SetFirstUsed(Licence lic, DateTime dtFirstUsed)
        {
            // m_DateFirstUsed is private, so it is set by reflection; renaming that field breaks
            // this helper at run time. Writing the record back makes the next GetLicence see the
            // new date.
            typeof(Licence).GetField("m_DateFirstUsed", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lic, dtFirstUsed);
            Licence.WriteLicenseToRegistry(null, lic);
        }
    }
}
