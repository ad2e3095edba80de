using System;
using ZalriLio.Licensing.Client;
using Xunit;

namespace Deactivation.Tests
{
    public class LicenceTests : TestHost
    {
        [Fact]
        public void InstallThenStartGivesAFourteenDayTrial()
        {
            Licence.InitializeAtInstall("Test Product", 7, 1, 0, "{11111111-2222-3333-4444-555555555555}", "Blob2");
            Licence lic = Licence.GetLicence(7, "Test Product", 1, 0, "Blob2");
            Assert.Equal(TrialStatus.InTrial, lic.TrialStatus);
            Assert.Equal(14, lic.DaysLeftInTrial);
            Assert.False(lic.Activated);
            Assert.True(Licensing.IsValidMachineHash(lic.MachineHash));
        }
    }
}
