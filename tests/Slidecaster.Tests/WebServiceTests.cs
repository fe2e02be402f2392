using System.Net;
using System.Net.Sockets;
using Slidecaster.WPF.Business;
using Slidecaster.WPF.Properties;
using Xunit;

namespace Slidecaster.Tests
{
    public class WebServiceTests
    {
        [Fact]
        public void BuyOn11thPhotoShowsTheLicenceServersRefusal()
        {
            // Port 0 makes the system choose a free port, which is released again for the
            // HttpListener to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Settings.Default["WebServiceRoot"] = "http://127.0.0.1:" + port;

            HttpListener licenceServer = LicenceServer.Program.Listen("http://127.0.0.1:" + port + "/");
            try
            {
                string refusal = WebService.Instance(null).Validate("buyer@example.com", "secret", "CODE");
                Assert.Contains("buyer@example.com", refusal);
                Assert.DoesNotContain("Error with Validation", refusal);
            }
            finally
            {
                licenceServer.Stop();
            }

            // With the listener stopped the same call gives the error text, proving the refusal
            // above came from the server.
            Assert.Equal("Error with Validation, try again or contact support",
                WebService.Instance(null).Validate("buyer@example.com", "secret", "CODE"));
        }
    }
}
