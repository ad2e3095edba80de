/*
 * Tests the licence client's activation path against the refusing ActivationServer.exe, run
 * locally, and against malformed or unsigned responses. The first test points the client at a
 * chosen local port through the registry, checks the server's refusal while it runs, then kills it
 * so the same call becomes a connection error. The other tests pass hand-built response strings
 * straight to the client's activation and verification methods without any server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using ZalriLio.Licensing.Client;
using ZalriLio.Licensing.Client.ServerComms;
using Xunit;

namespace Deactivation.Tests
{
    public class ActivationTests : TestHost
    {
        [Fact]
        public void TheLicensingServerRefusesAndAStoppedOneIsAConnectionError()
        {
            int port = FreePort();
            // Written before InstallAndStart so the client's activation calls go to the port that
            // StartServer will listen on.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ZalriLio\Licensing", "Activation server URL", "http://localhost:" + port + "/Activation.asmx");
            Licence lic = InstallAndStart();
            lic.SerialNumber = Serial("123-456-123456");

            Process server = StartServer(port);
            try
            {
                // A refusal is a real server answer, so it is not flagged as a connection error;
                // its message is the Error document built by RefuseActivation.
                ActivationException refused = Assert.Throws<ActivationException>(() => lic.DoActivation());
                Assert.False(refused.ConnectionError);
                // The title comes from parsing that Error document, which the server fills with
                // "Activation refused".
                Assert.Equal("Activation refused", ErrorMessages.SEMGetErrorMessages(refused.Message, "").m_strTitle);
                // The server puts the request's serial number, in bold, into the Description, so
                // it appears in the message.
                Assert.Contains(lic.SerialNumber, refused.Message);
                Assert.False(lic.Activated);
            }
            finally
            {
                // WaitForExit makes sure the listener has gone before the second call, so that
                // call cannot reach it.
                server.Kill();
                server.WaitForExit();
            }

            ActivationException down = Assert.Throws<ActivationException>(() => lic.DoActivation());
            Assert.True(down.ConnectionError);
            // Once nothing listens on the port, the failure becomes the client's standard
            // unable-to-connect message.
            Assert.Equal(ErrorMessages.StrConnectionErrorMessage(ClientResources.MessageUnableToConnect, true), down.Message);
        }

        private static int FreePort()
        {
            // Port 0 makes the system pick an unused loopback port, which is read back and
            // released for the server to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Starts the licensing server stand-in and waits until it listens.
        /// </summary>
        private static Process StartServer(int port)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "ActivationServer.exe " + port);
            psi.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            Process server = Process.Start(psi);
            // ReadLine blocks until the server prints its first line, which it writes only after
            // its listener has started.
            Assert.Contains("listening", server.StandardOutput.ReadLine());
            return server;
        }

        [Fact]
        public void ResponsesThatAreNotWellFormedOrNotSignedAreRejected()
        {
            Licence lic = InstallAndStart();
            lic.SerialNumber = Serial("123-456-123456");
            string unsigned = "<activationresponse><data><serialnumber>" + lic.SerialNumber + "</serialnumber></data><signature></signature></activationresponse>";
            // The tampered copy has a base64 value in the signature element, so a signature is
            // present but fails verification.
            string tampered = unsigned.Replace("<signature></signature>", "<signature>" + Convert.ToBase64String(new byte[128]) + "</signature>");

            Assert.Equal(ClientResources.RESPONSE_WRONG_FORMAT, Assert.Throws<ActivationException>(() => lic.ActivateFromXML("<activationresponse>")).Message);
            Assert.Equal(ClientResources.RESPONSE_WRONG_FORMAT, Assert.Throws<ActivationException>(() => lic.ActivateFromXML("<activationresponse/>")).Message);
            Assert.Equal(ClientResources.RESPONSE_NO_SIGNATURE, Assert.Throws<ActivationException>(() => lic.ActivateFromXML(unsigned)).Message);
            // All three failures leave the licence unactivated, as the next line checks.
            Assert.Equal(ClientResources.RESPONSE_WRONG_SIGNATURE, Assert.Throws<ActivationException>(() => lic.ActivateFromXML(tampered, PersistStates.PersistAlways)).Message);
            Assert.False(lic.Activated);

            Assert.Throws<ArgumentException>(() => Licence.ActivateOnly(null, "not a serial", tampered));
            Assert.Equal(ClientResources.RESPONSE_WRONG_FORMAT, Assert.Throws<ActivationException>(() => Licence.ActivateOnly(null, lic.SerialNumber, "<activationresponse>")).Message);
            Assert.Equal(ClientResources.RESPONSE_WRONG_SIGNATURE, Assert.Throws<ActivationException>(() => Licence.ActivateOnly(null, lic.SerialNumber, tampered)).Message);

            Assert.Equal(ClientResources.RESPONSE_WRONG_FORMAT, Assert.Throws<ActivationException>(() => RemoteLicence.ActivateFromXML(lic, "<activationresponse>", PersistStates.PersistAlways)).Message);
            // Unlike the format error above, a bad signature here gives false rather than an
            // exception.
            Assert.False(RemoteLicence.ActivateFromXML(lic, tampered, PersistStates.PersistAlways));
            // No licence file for the product may be written by any of the failed attempts.
            Assert.False(File.Exists(Path.Combine(Licensing.CreateLicenseDirectory(), Licensing.LicenseFileNameS(null, Product, 1, 0))));
        }

        [Fact]
        public void TheResponseIsTakenOutOfTheTextAroundIt()
        {
            string response = "<activationresponse><data/><signature/></activationresponse>";
            string verified;
            // Only the activationresponse element is cut out of the surrounding text and returned
            // through verified.
            Assert.True(Licence.FVerifyActivationResponse("Dear customer,\r\n" + response + "\r\nRegards", out verified));
            Assert.Equal(response, verified);
            Assert.False(Licence.FVerifyActivationResponse("<activationresponse><data></activationresponse>", out verified));
            Assert.False(Licence.FVerifyActivationResponse("no response here", out verified));
        }
    }
}
