/*
 * These tests check the checks and formats that licences rely on: the shapes and checksums of
 * serial numbers, the checksums of machine hashes and the rule for when two hashes count as
 * similar, encrypted records written in the old and new formats, friendly edition names, and the
 * XML of an activation request. Each serial is built by Serial, which appends the CRC16 of its
 * start as four hex digits.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using ZalriLio.Licensing.Client;
using ZalriLio.Licensing.Client.ServerComms;
using Xunit;

namespace Deactivation.Tests
{
    public class LicensingTests : TestHost
    {
        [Fact]
        public void SerialNumbersNeedTheirFormatAndChecksum()
        {
            // Two serial shapes are accepted with their checksum: three-three-six digits and the
            // AB-1-C-12345 form. A fixed suffix in place of the computed checksum, or a group one
            // digit short, is rejected.
            Assert.True(Licensing.IsValidSerialNumber(Serial("123-456-123456")));
            Assert.False(Licensing.IsValidSerialNumber("123-456-123456-0000"));
            Assert.False(Licensing.IsValidSerialNumber("123-456-12345"));

            Assert.True(Licensing.IsValidSerialNumber(Serial("AB-1-C-12345")));
            // Surrounding spaces and lower case are accepted.
            Assert.True(Licensing.IsValidSerialNumber(" " + Serial("AB-1-C-12345").ToLower() + " "));
            Assert.False(Licensing.IsValidSerialNumber("AB-1-C-12345-0000"));
            // This serial's checksum is correct, yet it is rejected, so the shape itself is
            // checked as well as the checksum.
            Assert.False(Licensing.IsValidSerialNumber(Serial("A1-1-C-12345")));
        }

        [Fact]
        public void MachineHashesNeedTheirChecksumAndAreSimilarWhenOnePartMatches()
        {
            // A hash is built from three parts. Each of the next three hashes shares exactly one
            // part with it, and the last shares none.
            string hash = Utils.StrMakeMachineHash("00AABBCCDDEE", "1a2b3c4d", "HOST-ONE");
            string sameCard = Utils.StrMakeMachineHash("00AABBCCDDEE", "99887766", "HOST-TWO");
            string sameDisk = Utils.StrMakeMachineHash("001122334455", "1a2b3c4d", "HOST-TWO");
            string sameName = Utils.StrMakeMachineHash("001122334455", "99887766", "HOST-ONE");
            string other = Utils.StrMakeMachineHash("001122334455", "99887766", "HOST-TWO");
            // The first 15 characters are the first three groups and their dashes. The last group
            // is replaced by 0000, or by 1111 when it already ends in 0000, so it always differs
            // from the real checksum.
            string badChecksum = hash.Substring(0, 15) + (hash.EndsWith("0000") ? "1111" : "0000");

            Assert.True(Licensing.IsValidMachineHash(hash));
            Assert.False(Licensing.IsValidMachineHash(badChecksum));
            // Cutting the hash to 14 characters drops the last dash and group, which makes it
            // invalid.
            Assert.False(Licensing.IsValidMachineHash(hash.Substring(0, 14)));

            // One matching part is enough for two hashes to be similar.
            Assert.True(Licensing.HashesAreSimilar(hash, sameCard));
            Assert.True(Licensing.HashesAreSimilar(hash, sameDisk));
            Assert.True(Licensing.HashesAreSimilar(hash, sameName));
            Assert.False(Licensing.HashesAreSimilar(hash, other));
            // Even with all three parts matching, a bad checksum makes the hashes not similar.
            Assert.False(Licensing.HashesAreSimilar(hash, badChecksum));
        }

        [Fact]
        public void LicenceRecordsSurviveEncryptionInBothFormats()
        {
            // A format 1 record: no version marker, and it ends after the product code.
            MemoryStream old = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(old))
            {
                // The old layout is three tick values, a status byte, the extension flag and an
                // int product code, in that order.
                writer.Write(DateTime.UtcNow.AddDays(-2.5).Ticks);
                writer.Write(DateTime.UtcNow.AddDays(-1).Ticks);
                writer.Write(DateTime.UtcNow.AddDays(-3).Ticks);
                writer.Write((byte)TrialStatus.InTrial);
                writer.Write(true);
                writer.Write(42);
            }
            byte[] encrypted = Utils.Encrypt(old.ToArray());
            // Encryption changes the bytes, so the round trip below is a real test of Decrypt.
            Assert.NotEqual(old.ToArray(), encrypted);

            // The old record has no edition or location, so these come back as "evaluation" and
            // DEFAULT_LOCATION. The stored dates give 11 days left.
            Licence lic = Licence.Deserialize(new MemoryStream(Utils.Decrypt(encrypted)));

            Assert.Equal(42, lic.ProductCode);
            Assert.Equal(TrialStatus.InTrial, lic.TrialStatus);
            Assert.True(lic.Extended);
            Assert.Equal(11, lic.DaysLeftInTrial);
            Assert.Equal("evaluation", lic.Edition);
            Assert.Equal(Licensing.DEFAULT_LOCATION, lic.Location);

            // Written again, it is a format 2 record that keeps edition and location too.
            lic.Edition = "professional";
            lic.Location = "Blob3";
            MemoryStream current = new MemoryStream();
            // Serialize writes the current format, which also keeps the edition and the location.
            lic.Serialize(current);

            Licence back = Licence.Deserialize(new MemoryStream(Utils.Decrypt(Utils.Encrypt(current.ToArray()))));

            Assert.Equal(42, back.ProductCode);
            Assert.Equal(TrialStatus.InTrial, back.TrialStatus);
            Assert.True(back.Extended);
            Assert.Equal(11, back.DaysLeftInTrial);
            Assert.Equal("professional", back.Edition);
            Assert.Equal("Blob3", back.Location);
        }

        [Fact]
        public void EditionsHaveFriendlyNames()
        {
            // Evaluation and standard have an empty friendly name, professional and lite are
            // shortened, and any other edition is passed through unchanged.
            Assert.Equal("", Licence.Product.StrGetFriendlyEdition("evaluation"));
            Assert.Equal("", Licence.Product.StrGetFriendlyEdition("standard"));
            Assert.Equal("Pro", Licence.Product.StrGetFriendlyEdition("professional"));
            Assert.Equal("Lite", Licence.Product.StrGetFriendlyEdition("lite"));
            Assert.Equal("enterprise", Licence.Product.StrGetFriendlyEdition("enterprise"));
        }

        [Fact]
        public void TheActivationRequestNamesTheLicence()
        {
            string serial = Serial("123-456-123456");
            string hash = Utils.StrMakeMachineHash("00AABBCCDDEE", "1a2b3c4d", "HOST-ONE");
            Licence lic = new Licence();
            lic.SerialNumber = serial;
            lic.MachineHash = hash;
            lic.ProductCode = 7;
            lic.MajorVersion = 3;
            lic.MinorVersion = 1;
            // A session is generated so that the request's session element holds a parseable Guid.
            lic.GenerateNewSession();

            XmlDocument request = new XmlDocument();
            request.LoadXml(lic.GetActivateRequestXML());

            XmlNode root = request.SelectSingleNode("activationrequest");
            // The request format version is fixed at 3. The other elements echo the licence's
            // fields, and the locale is the current UI culture name.
            Assert.Equal("3", root["version"].InnerText);
            Assert.Equal(hash, root["machinehash"].InnerText);
            Assert.Equal("7", root["productcode"].InnerText);
            Assert.Equal("3", root["majorversion"].InnerText);
            Assert.Equal("1", root["minorversion"].InnerText);
            Assert.Equal(serial, root["serialnumber"].InnerText);
            Guid session;
            Assert.True(Guid.TryParse(root["session"].InnerText, out session));
            Assert.Equal(Thread.CurrentThread.CurrentUICulture.Name, root["locale"].InnerText);
        }
    }
}
