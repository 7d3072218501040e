using System;
using OpcUaGateway.Language;
using OpcUaGateway.ViewModel;
using Xunit;

namespace OpcUaGateway.Tests
{
    public class ServerTests
    {
        private const string Nodes =
            "<TopElement Name=\"Plant\" Description=\"\"><Folder Name=\"Line\">" +
            "<Element Name=\"Speed\" DataType=\"Int16\" Writable=\"1\" Array=\"-1\" DefaultValue=\"5\" />" +
            "<Element Name=\"Label\" DataType=\"String\" Writable=\"1\" Array=\"-1\" DefaultValue=\"hello\" />" +
            "<Element Name=\"Samples\" DataType=\"Float\" Writable=\"1\" Array=\"3\" DefaultValue=\"\" />" +
            "<Element Name=\"Locked\" DataType=\"Boolean\" Writable=\"0\" Array=\"-1\" DefaultValue=\"true\" />" +
            "</Folder></TopElement>";

        private static ServerViewModel Start()
        {
            ServerViewModel server = Program.Locator.ServerViewModel;
            Program.WriteNodes(Nodes);
            server.StartServer();
            return server;
        }

        [Fact]
        public void StartPublishesTheNodeFileWithItsTypes()
        {
            ServerViewModel server = Start();
            Assert.Equal(Strings.ServerViewModel_2, server.OpcUaStatus);
            Assert.EndsWith(":7718", server.OpcEndpoint);
            using (OpcUaClient client = Program.Connect(7718))
            {
                Assert.Equal((short)5, client.Read("ns=2;s=Plant.Line.Speed"));
                Assert.Equal("hello", client.Read("ns=2;s=Plant.Line.Label"));
                Assert.Equal(new float[3], client.Read("ns=2;s=Plant.Line.Samples"));
                Assert.Equal(true, client.Read("ns=2;s=Plant.Line.Locked"));
            }
        }
    }
}
