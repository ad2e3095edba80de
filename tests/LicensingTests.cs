using ZalriLio.Licensing.Client;
using Xunit;

namespace Deactivation.Tests
{
    public class LicensingTests : TestHost
    {
        [Fact]
        public void SerialNumbersNeedTheirFormatAndChecksum()
        {
            Assert.True(Licensing.IsValidSerialNumber("123-456-123456-" + Checksum("123-456-123456")));
            Assert.False(Licensing.IsValidSerialNumber("123-456-123456-0000"));
            Assert.False(Licensing.IsValidSerialNumber("123-456-12345"));
        }

        internal static string Checksum(string text)
        {
            return ZalriLio.Licensing.Client.ServerComms.Utils.CRC16(text).ToString("X4");
        }
    }
}
