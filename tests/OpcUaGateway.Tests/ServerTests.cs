/*
 * These tests drive the shared ServerViewModel through start, restart and shutdown against a node
 * file written just before each start, and connect with the gateway's OpcUaClient. The assembly
 * runs tests one at a time, so each test restarts the one server on Program.Port and gets the node
 * file's default values again. Private state, the running application and its sessions and
 * certificate, is read through reflection. The settings for the anonymous login and the port are
 * changed on ConfigViewModel around a start and set back afterwards, so later tests see the normal
 * values.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using OpcUaGateway.Common;
using OpcUaGateway.Core;
using OpcUaGateway.Entity;
using OpcUaGateway.Language;
using OpcUaGateway.Manager;
using OpcUaGateway.Server;
using OpcUaGateway.ViewModel;
using Xunit;

namespace OpcUaGateway.Tests
{
    /// <summary> The OPC UA server as ServerViewModel starts it, with the gateway's own client. </summary>
    public class ServerTests
    {
        /// <summary>
        /// The node file covers a variable outside any top element, scalars with defaults, a
        /// one-dimensional array with an empty default, a read-only Boolean and a 2-by-3 array.
        /// </summary>
        private const string Nodes =
            "<Element Name=\"Loose\" DataType=\"Int32\" Writable=\"1\" Array=\"-1\" DefaultValue=\"7\" />" +
            "<TopElement Name=\"Plant\" Description=\"\"><Folder Name=\"Line\">" +
            "<Element Name=\"Speed\" DataType=\"Int16\" Writable=\"1\" Array=\"-1\" DefaultValue=\"5\" />" +
            "<Element Name=\"Label\" DataType=\"String\" Writable=\"1\" Array=\"-1\" DefaultValue=\"hello\" />" +
            "<Element Name=\"Samples\" DataType=\"Float\" Writable=\"1\" Array=\"3\" DefaultValue=\"\" />" +
            "<Element Name=\"Locked\" DataType=\"Boolean\" Writable=\"0\" Array=\"-1\" DefaultValue=\"true\" />" +
            "<Element Name=\"Grid\" DataType=\"Int32\" Writable=\"1\" Array=\"2,3\" DefaultValue=\"\" />" +
            "</Folder></TopElement>";

        /// <summary>
        /// The node file is written before every start, because other tests may have left a
        /// different one behind.
        /// </summary>
        private static ServerViewModel Start()
        {
            ServerViewModel server = Program.Locator.ServerViewModel;
            Program.WriteNodes(Nodes);
            server.StartServer();
            return server;
        }

        private static SampleApplication ApplicationOf(ServerViewModel server)
        {
            // Reads ServerViewModel's private application field, which holds the SampleApplication
            // it started.
            return (SampleApplication)typeof(ServerViewModel).GetField("application", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
        }

        /// <summary>
        /// Binds the port on every address and releases it straight away. A SocketException means
        /// something still holds the port.
        /// </summary>
        private static bool PortIsFree(int port)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void StartPublishesTheNodeFileWithItsTypes()
        {
            ServerViewModel server = Start();
            Assert.Equal(Strings.ServerViewModel_2, server.OpcUaStatus);
            Assert.EndsWith(":" + Program.Port, server.OpcEndpoint);
            using (OpcUaClient client = Program.Connect(Program.Port))
            {
                Assert.Equal((short)5, client.Read("ns=2;s=Plant.Line.Speed"));
                Assert.Equal("hello", client.Read("ns=2;s=Plant.Line.Label"));
                // Array="3" with an empty default reads back as three zeros.
                Assert.Equal(new float[3], client.Read("ns=2;s=Plant.Line.Samples"));
                Assert.Equal(true, client.Read("ns=2;s=Plant.Line.Locked"));
                // A variable outside any folder.
                Assert.Equal(7, client.Read("ns=2;s=Loose"));
            }
        }

        [Fact]
        public void TheSavedPortIsTheOneTheNextServerListensOn()
        {
            // The port is saved before the new ServerViewModel is built and set back before it
            // starts. The endpoint still ends in the new port, which shows the port is taken when
            // the object is built. Restoring it keeps the other tests on Program.Port.
            ConfigViewModel config = Program.Locator.ConfigViewModel;
            int port = Program.FreePort();
            config.OpcUaServerPort = port;
            var next = new ServerViewModel(new Logger());
            config.OpcUaServerPort = Program.Port;
            Program.WriteNodes(Nodes);
            next.StartServer();
            try
            {
                Assert.EndsWith(":" + port, next.OpcEndpoint);
                using (OpcUaClient client = Program.Connect(port))
                {
                    Assert.Equal((short)5, client.Read("ns=2;s=Plant.Line.Speed"));
                }
            }
            finally
            {
                // The extra server is shut down even when an assertion fails, so its port is
                // released.
                next.ShutdownServer();
            }
        }

        [Fact]
        public void RestartEndsStartedOnTheSamePortAndShutdownFreesIt()
        {
            ServerViewModel server = Start();
            // Restarting twice in a row must still end in the same running status that a plain
            // start shows.
            server.RestartOpcUaServerCommand.Execute(null);
            server.RestartOpcUaServerCommand.Execute(null);
            Assert.Equal(Strings.ServerViewModel_2, server.OpcUaStatus);
            using (OpcUaClient client = Program.Connect(Program.Port))
            {
                Assert.True(client.IsConnected);
            }
            server.ShutdownServer();
            Assert.Equal(Strings.ServerViewModel_6, server.OpcUaStatus);
            // After shutdown nothing is bound to the port any more.
            Assert.True(PortIsFree(Program.Port));
        }

        [Fact]
        public void LoginTakesRootAndStoredUsersAndAnonymousOnlyWhenSwitchedOn()
        {
            Start();
            // The users are stored in the database. The viewer is marked read-only and is expected
            // to be refused a login.
            var users = new UserManager();
            users.Add(new User { Name = "operator", Password = "secret", Created = DateTime.Now });
            users.Add(new User { Name = "viewer", Password = "secret", IsOnlyRead = true, Created = DateTime.Now });
            Program.Locator.ConfigViewModel.AnonymousToken = false;

            using (Program.Connect(Program.Port))
            using (Program.Connect(Program.Port, "operator", "secret"))
            {
            }
            Assert.Throws<Exception>(() => Program.Connect(Program.Port, "operator", "wrong"));
            Assert.Throws<Exception>(() => Program.Connect(Program.Port, "viewer", "secret"));
            // Passing null as the user leaves UserIdentity unset, which is an anonymous login. It
            // is refused while AnonymousToken is off.
            Assert.Throws<Exception>(() => Program.Connect(Program.Port, null));

            Program.Locator.ConfigViewModel.AnonymousToken = true;
            using (OpcUaClient anonymous = Program.Connect(Program.Port, null))
            {
                Assert.True(anonymous.IsConnected);
            }
            // Turned off again so later tests start from the refused-anonymous case.
            Program.Locator.ConfigViewModel.AnonymousToken = false;
        }

        [Fact]
        public void ALoggedInClientStandsInTheSessionsUntilItDisconnects()
        {
            SampleApplication application = ApplicationOf(Start());
            using (Program.Connect(Program.Port))
            {
                // Exactly one session exists while the client is connected. It records the
                // client's address, a name numbered from 0 and the username token type.
                OpcUaSession session = Assert.Single(application.OpcUaSessions);
                Assert.StartsWith("127.0.0.1:", session.Endpoint);
                Assert.Equal("Session0", session.SessionName);
                Assert.Equal(UserIdentityTokenType.UserNameIdentityToken, session.UserIdentityTokenType);
            }
            // Sessions are removed some time after the disconnect, so the count is polled.
            Assert.True(Program.Eventually(() => application.OpcUaSessions.Count == 0));
        }

        [Fact]
        public void AWrittenValueIsReadBackByEveryClient()
        {
            Start();
            using (OpcUaClient writer = Program.Connect(Program.Port))
            using (OpcUaClient reader = Program.Connect(Program.Port))
            {
                Assert.Equal(StatusCode.Good, writer.Write("ns=2;s=Plant.Line.Speed", (short)42));
                Assert.Equal(StatusCode.Good, writer.Write("ns=2;s=Plant.Line.Samples", new float[] { 1.5f, 2, 3 }));
                Assert.Equal((short)42, writer.Read("ns=2;s=Plant.Line.Speed"));
                Assert.Equal((short)42, reader.Read("ns=2;s=Plant.Line.Speed"));
                Assert.Equal(new float[] { 1.5f, 2, 3 }, reader.Read("ns=2;s=Plant.Line.Samples"));

                Assert.Throws<Exception>(() => reader.Read("ns=2;s=Plant.Line.Missing"));
                // Writable="0" in the node file makes the variable read-only.
                Assert.NotEqual(StatusCode.Good, writer.Write("ns=2;s=Plant.Line.Locked", false));
                Assert.Equal(true, reader.Read("ns=2;s=Plant.Line.Locked"));
                // Several at once: true only when every one is written.
                Assert.True(writer.Write(new[] { "ns=2;s=Plant.Line.Speed", "ns=2;s=Loose" }, new object[] { (short)43, 8 }));
                // The batch fails because Locked is read-only, yet Speed, written first, still
                // reads back 44. A failing write does not undo the ones that already succeeded.
                Assert.False(writer.Write(new[] { "ns=2;s=Plant.Line.Speed", "ns=2;s=Plant.Line.Locked" }, new object[] { (short)44, false }));
                Assert.Equal((short)44, reader.Read("ns=2;s=Plant.Line.Speed"));
            }
        }

        [Fact]
        public void ATwoDimensionalArrayKeepsItsShapeAndLeavesTheOtherValuesAlone()
        {
            Start();
            using (OpcUaClient client = Program.Connect(Program.Port))
            {
                object speed = null;
                // Grid is subscribed too, so the Speed check below runs while the two-dimensional
                // variable is also being monitored.
                client.AddSubscription("ns=2;s=Plant.Line.Grid", value => { });
                client.AddSubscription("ns=2;s=Plant.Line.Speed", value => speed = value);

                var grid = new int[,] { { 1, 2, 3 }, { 4, 5, 6 } };
                Assert.Equal(StatusCode.Good, client.Write("ns=2;s=Plant.Line.Grid", grid));
                int[,] read = Assert.IsType<int[,]>(client.Read("ns=2;s=Plant.Line.Grid"));
                Assert.Equal(6, read[1, 2]);
                Assert.Equal(grid, read);
                // Speed still holds its file default of 5 from this test's restart, so writing
                // Grid left it alone.
                Assert.Equal((short)5, client.Read("ns=2;s=Plant.Line.Speed"));

                Assert.Equal(StatusCode.Good, client.Write("ns=2;s=Plant.Line.Speed", (short)9));
                // The subscription callback runs on another thread, so the captured value is
                // polled.
                Assert.True(Program.Eventually(() => Equals(speed, (short)9)));
            }
        }

        [Fact]
        public void TheFirstStartWritesTheCertificateAndTheNextLoadsIt()
        {
            // With both files gone, the next start must create them.
            File.Delete(Consts.ServerCertificatePath);
            File.Delete(Consts.ServerKeyPath);
            ServerViewModel server = Start();
            Assert.True(File.Exists(Consts.ServerCertificatePath));
            Assert.True(File.Exists(Consts.ServerKeyPath));
            string first = ApplicationOf(server).ApplicationCertificate.Thumbprint;

            // The second start finds the files and keeps the same thumbprint, along with a loaded
            // private key.
            server.StartServer();
            Assert.Equal(first, ApplicationOf(server).ApplicationCertificate.Thumbprint);
            Assert.NotNull(ApplicationOf(server).ApplicationPrivateKey);
        }

        [Fact]
        public void ANodeFileWithAnUnknownDataTypeFailsTheStartAndLeavesThePortFree()
        {
            ServerViewModel server = Program.Locator.ServerViewModel;
            // Decimal is not a supported data type, so building the address space fails.
            Program.WriteNodes("<TopElement Name=\"Bad\"><Element Name=\"X\" DataType=\"Decimal\" Writable=\"1\" Array=\"-1\" /></TopElement>");
            // The failure is shown in the window's snackbar, which needs WPF: here that last step throws.
            Assert.Throws<FileNotFoundException>(() => server.StartServer());
            // After the failure the status shows the error state and the port stays unbound.
            Assert.Equal(Strings.ServerViewModel_3, server.OpcUaStatus);
            Assert.True(PortIsFree(Program.Port));
        }
    }
}
