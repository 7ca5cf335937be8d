/*
 * Runs the license client against the loopback server from LicenseServerFixture, which refuses
 * every request. CheckLicense then leaves no license result, while RegisterLicense and
 * RevokeLicense throw ServiceFaultException. The second test points the static ServerUri at a port
 * with no listener and restores it afterwards, so the fixture's address stays in place for other
 * tests.
 */
using MelsaRa.License.ClientLib;
using MelsaRa.License.CommonLib.Data;
using System;
using Xunit;

namespace MelsaRa.FileBackup.Tests
{
    public class LicenseTests : IClassFixture<LicenseServerFixture>
    {
        [Fact]
        public void ClientEndsWithoutLicenceAndReportsTheRefusedRegistration()
        {
            // This sentinel shows whether the save callback ran. The last assertion expects it
            // unchanged, since no license was ever granted.
            string saved = "untouched";
            var client = new ClientLicense(Guid.NewGuid()) { SaveEncryptedLicenseCallback = l => saved = l };
            client.SetLicenseEntered("ABCD-EFGH");
            // Here the refusal does not throw; it only leaves the result null.
            client.CheckLicense();
            Assert.Null(client.GetLicenseResult());

            client.SetEmailEntered("anna@example.org");
            // For registration, the server's refusal surfaces as an exception whose message
            // carries the word "refused".
            var refusal = Assert.Throws<ServiceFaultException>(() => client.RegisterLicense());
            Assert.Contains("refused", refusal.Message);
            Assert.Null(client.GetLicenseResult());
            Assert.Throws<ServiceFaultException>(() => client.RevokeLicense());
            Assert.Equal("untouched", saved);
        }

        [Fact]
        public void UnreachableServerIsAServiceFault()
        {
            string uri = ClientLicense.ServerUri;
            // ServerUri is static and shared with the fixture, so it is swapped only inside the
            // try block and put back in finally.
            ClientLicense.ServerUri = "http://localhost:1/";
            try
            {
                Assert.Throws<ServiceFaultException>(() => new ClientLicense(Guid.NewGuid()).CheckLicense());
            }
            finally
            {
                ClientLicense.ServerUri = uri;
            }
        }
    }
}
