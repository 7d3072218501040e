using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using OpcUaGateway.Dao;
using OpcUaGateway.ViewModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpcUaGateway.Tests
{
    /// <summary>
    /// The program's start as App does it (tables, then the services of the ViewModelLocator), once
    /// per test run, in the program's own folder with a fresh database and a free port saved.
    /// </summary>
    internal static class Program
    {
        private static readonly Lazy<ViewModelLocator> locator = new Lazy<ViewModelLocator>(() =>
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            File.Delete(Common.Constants.DatabaseName);
            SugarDao.CreateTable();
            SugarDao.CreateModbusTable();
            var started = new ViewModelLocator();
            SavePort();
            return started;
        });

        public static ViewModelLocator Locator => locator.Value;

        /// <summary> The server's port for this run: a free one, saved as on the settings page before the server first starts. </summary>
        public static readonly int Port = FreePort();

        public static void SavePort()
        {
            new ConfigViewModel().OpcUaServerPort = Port;
        }

        public static void WriteNodes(string body)
        {
            File.WriteAllText(Common.BConstants.PathXML, "<OpcUaNodes>" + body + "</OpcUaNodes>");
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static OpcUaClient Connect(int port, string user = "root", string password = "root")
        {
            var client = new OpcUaClient("127.0.0.1", port);
            if (user != null)
            {
                client.UserIdentity = new UserIdentity(user, password);
            }
            client.ConnectServer();
            return client;
        }

        public static bool Eventually(Func<bool> condition, int milliseconds = 10000)
        {
            for (int waited = 0; waited < milliseconds; waited += 50)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
