using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OpcUaGateway.SCADA;
using Xunit;

namespace OpcUaGateway.Tests
{
    /// <summary> A device's nodes as the collect loop reads them and tells of their changes. </summary>
    public class CollectTests
    {
        [Fact]
        public void EveryChangeReachesTheListenerWithItsOwnValue()
        {
            var node = new Node { Name = "level" };
            var seen = new ConcurrentBag<object>();
            node.PropertyChanged += (sender, e) => seen.Add(((Node)sender).Value);
            for (int value = 1; value <= 100; value++)
            {
                node.Value = value;
            }
            Assert.True(Program.Eventually(() => seen.Count == 100));
            Assert.Equal(Enumerable.Range(1, 100), seen.Cast<int>().OrderBy(value => value));
        }

        [Fact]
        public void AStringArrayOfWholeBlocksIsReadToItsLastString()
        {
            using (var slave = new ModbusSlave())
            {
                for (int i = 0; i < 24; i++)
                {
                    slave.Registers[10 * i] = (ushort)(('a' + i) << 8 | 'z');
                }
                var client = new ModbusCommunicationClient("127.0.0.1", slave.Port, 1);
                client.Connect();
                // 24 strings of 20 characters take 240 registers: two whole blocks of 120.
                var node = new Node { ModbusRegisterType = ModbusRegisterType.HoldingRegister, DataType = DataType.String, IsArrary = true, ArraryLength = 24, StringLength = 20 };
                client.ReadValue(node);
                client.Dispose();
                Assert.Equal(Enumerable.Range(0, 24).Select(i => (char)('a' + i) + "z"), (string[])node.Value);
            }
        }

        [Fact]
        public void ADeviceThatTimesOutIsReconnectedWithoutLeavingItsOldConnectionsOpen()
        {
            using (var slave = new ModbusSlave { Mute = true })
            {
                var equipment = new Equipment { Name = "mute", EquipType = EquipType.ModbusTcp, IP = "127.0.0.1", Port = slave.Port, RefreshInterval = 100 };
                equipment.Nodes.Add(new Node { Name = "level", ModbusRegisterType = ModbusRegisterType.HoldingRegister, DataType = DataType.Int16 });
                equipment.CommunicationClient = new ModbusCommunicationClient(equipment.IP, equipment.Port, 1);
                equipment.CommunicationClient.Connect();
                var stop = new CancellationTokenSource();
                Task loop = Task.Run(() => equipment.Update(stop.Token));
                // Each read waits a second for its answer, then the device is connected anew.
                Thread.Sleep(4500);
                Assert.True(slave.Requests >= 3);
                Assert.True(Program.Eventually(() => slave.Open <= 1, 2000), slave.Open + " connections open");
                stop.Cancel();
                loop.Wait();
                equipment.CommunicationClient.Dispose();
            }
        }
    }
}
