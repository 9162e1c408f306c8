using System.IO;
using System.Net;
using System.Net.Sockets;
using WebShop;
using Xunit;

namespace Unimicro.Tests
{
    /// <summary>
    /// Exports and the customer number, against the web shop stand-in on 127.0.0.1 at a free port.
    /// </summary>
    public class ExportTests : ProgramTest
    {
        private readonly ErpLinkService _webShop;

        public ExportTests()
        {
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)port.LocalEndpoint).Port);
            port.Stop();
            // "webshop" is relative to the test folder that the base constructor has already made
            // current, so each test's uploads land in its own folder.
            _webShop = new ErpLinkService(url, "webshop");
            EditSettings(settings => settings.Element("ServiceUrl").Value = url);
        }

        public override void Dispose()
        {
            _webShop.Dispose();
            base.Dispose();
        }

        [Fact]
        public void ExportRunsQueriesThroughUnimicroAndDirectlyAndUploadsTheirFiles()
        {
            Assert.Equal(0, Import("<Root><Customer><Name>Kari</Name></Customer></Root>"));
            // The first export runs with only a customer in the database. The asserts below expect
            // no SalesOrders.xml, either locally or in the shop.
            Assert.Equal(0, Run("export"));

            Assert.Equal("<Customers><Customer number=\"1\">Kari</Customer></Customers>", File.ReadAllText("webshop/ErpExport/Customers.xml"));
            Assert.True(File.Exists("Customers.xml"));
            Assert.False(File.Exists("SalesOrders.xml"));
            Assert.False(File.Exists("webshop/ErpExport/SalesOrders.xml"));

            Assert.Equal(0, Import("<Root><SalesOrder><Head><kundenr>1</kundenr></Head><Row><varenr>A-1</varenr></Row></SalesOrder></Root>"));
            Assert.Equal(0, Run("export"));

            Assert.Equal("<SalesOrders><SalesOrder number=\"1\"><Value row=\"0\" field=\"kundenr\">1</Value><Value row=\"1\" field=\"varenr\">A-1</Value></SalesOrder></SalesOrders>",
                File.ReadAllText("webshop/ErpExport/SalesOrders.xml"));
        }

        [Fact]
        public void CustomerNumberIsSavedInTheWebShop()
        {
            Assert.Equal(0, Import("<Root><Customer saveNumber='W-17'><Name>Kari</Name></Customer></Root>"));

            Assert.Equal("W-17=1", File.ReadAllText("webshop/customers.txt").Trim());
        }

        [Fact]
        public void FailedUploadFailsTheExport()
        {
            File.WriteAllText("webshop/ErpExport", "not a folder");

            Assert.Equal(1, Run("export"));

            Assert.Contains("export failed: Web shop answered 500", Logged);
        }
    }
}
