/*
 * These tests start the whole gateway once for the class and check what OPC UA clients see against
 * local Modbus slaves. GatewayFixture clears the saved devices and saves one device per slave
 * through the device page's view model. It then writes a node file whose folders point at those
 * devices' ids, installs a MainViewModel, preloads the Preset slave and starts the server.
 * GatewayTests share that fixture. Its constructor waits until polling has begun. Each test then
 * reads or writes variables through a client and checks the slave registers or the device's
 * Connected flag.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using GalaSoft.MvvmLight.Ioc;
using OpcUaGateway.Common;
using OpcUaGateway.Dao;
using OpcUaGateway.Entity;
using OpcUaGateway.ViewModel;
using Xunit;

namespace OpcUaGateway.Tests
{
    /// <summary>
    /// The gateway as the program starts it: devices in the database, the node file, the server
    /// started through ServerViewModel, whose start hook sets up MainViewModel's gateway. The
    /// MainViewModel is made without its constructor, which holds the licence check.
    /// </summary>
    public sealed class GatewayFixture : IDisposable
    {
        /// <summary>
        /// Each slave listens on its own loopback port. Little and Big differ only in the endian
        /// type saved for them. Disabled is saved switched off. Stopping is closed by one test.
        /// Preset is loaded before the server starts.
        /// </summary>
        public readonly ModbusSlave Little = new ModbusSlave();
        public readonly ModbusSlave Big = new ModbusSlave();
        public readonly ModbusSlave Disabled = new ModbusSlave();
        public readonly ModbusSlave Stopping = new ModbusSlave();
        public readonly ModbusSlave Preset = new ModbusSlave();
        /// <summary> Preset's registers before the server starts: Int16 123, Int32 70000, Float 2.5, UInt16[] 7, 8, 9 (and coil 0 on). </summary>
        public readonly ushort[] Held = { 123, 0, 70000 & 0xFFFF, 70000 >> 16, 0x0000, 0x4020, 0, 0, 0, 0, 7, 8, 9 };
        /// <summary>
        /// Maps each slave to the ModbusInfo saved for it. Folder reads the Id that saving gave
        /// that object, so every Save must run before the node file is built.
        /// </summary>
        public readonly Dictionary<ModbusSlave, ModbusInfo> Devices = new Dictionary<ModbusSlave, ModbusInfo>();

        public GatewayFixture()
        {
            ViewModelLocator locator = Program.Locator;
            // The device page's list exists before a device is saved through it.
            _ = locator.ModbusConfigurationViewModel;
            using (var db = SugarDao.GetInstance())
            {
                // Clears any devices saved earlier in this run, so that only the five below are
                // configured and polled.
                db.ExecuteCommand("DELETE FROM \"ModbusInfo\"", Array.Empty<SQLiteParameter>());
            }
            Save(Little, ModbusEndianType.LittleEndian, true);
            Save(Big, ModbusEndianType.BigEndian, true);
            Save(Disabled, ModbusEndianType.LittleEndian, false);
            Save(Stopping, ModbusEndianType.LittleEndian, true);
            Save(Preset, ModbusEndianType.LittleEndian, true);
            // Register layout shared by Little and Preset: Level at register 0, Count at 2 to 3,
            // Temp at 4 to 5, Table at 10 to 12 and Run on coil 0. That is 13 registers in all,
            // matching the length of Held.
            string mapped = Variable("Level", "Int16", 0) + Variable("Count", "Int32", 2) + Variable("Temp", "Float", 4) +
                Variable("Run", "Boolean", 0, "Coil") + Variable("Table", "UInt16", 10, array: 3);
            // Big appears under both top elements, so Plant.Big.Count and Line2.Big.Level both map
            // to the same slave.
            Program.WriteNodes("<TopElement Name=\"Plant\">" +
                Folder("Little", Little, mapped) +
                Folder("Preset", Preset, mapped) +
                Folder("Big", Big, Variable("Count", "Int32", 2)) +
                Folder("Disabled", Disabled, Variable("Level", "Int16", 0)) +
                Folder("Stopping", Stopping, Variable("Level", "Int16", 0)) +
                "</TopElement><TopElement Name=\"Line2\">" + Folder("Big", Big, Variable("Level", "Int16", 0)) + "</TopElement>");

            // Only the two fields set below are filled. Every other field of this MainViewModel
            // keeps its default.
            var main = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
            typeof(MainViewModel).GetField("log", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, new Logger());
            typeof(MainViewModel).GetField("dicNode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, new Dictionary<string, string>());
            // Replaces any MainViewModel already in the SimpleIoc container, so that resolving the
            // type hands out this instance.
            SimpleIoc.Default.Unregister<MainViewModel>();
            SimpleIoc.Default.Register(() => main);

            // The values go in before StartServer, so the first poll already finds them on the
            // device.
            Held.CopyTo(Preset.Registers, 0);
            Preset.Coils[0] = true;
            // This is the value that Line2.Big.Level is expected to show.
            Big.Registers[0] = 77;
            // Starting last means the database, node file and MainViewModel above are all in place
            // when the server reads them.
            locator.ServerViewModel.StartServer();
        }

        private void Save(ModbusSlave slave, ModbusEndianType endian, bool enabled)
        {
            // A RefreshInterval of 100 is why the Preset test samples every 150 ms, a wait longer
            // than one poll.
            var device = new ModbusInfo { EquipName = "slave", IP = "127.0.0.1", Port = slave.Port, ModbusType = ModbusType.ModbusTcp, EndianType = endian, IsEnabled = enabled, RefreshInterval = 100 };
            new ModbusViewModel(device).SaveModbusCommand.Execute(null);
            Devices[slave] = device;
        }

        private string Folder(string name, ModbusSlave slave, string variables)
        {
            // The Replace is case-sensitive, so it changes only the ModbusId value "ID" and leaves
            // the attribute name "ModbusId" as it is.
            return $"<Folder Name=\"{name}\">" + variables.Replace("ID", Devices[slave].Id.ToString()) + "</Folder>";
        }

        private static string Variable(string name, string type, int address, string register = "HoldingRegister", int array = -1)
        {
            return $"<Element Name=\"{name}\" DataType=\"{type}\" Writable=\"1\" Array=\"{array}\" DefaultValue=\"\" " +
                $"ModbusId=\"ID\" ModbusRegisterType=\"{register}\" ModbusAddress=\"{address}\" StringLen=\"0\" />";
        }

        /// <summary>
        /// Disposes the application instance first, then closes every slave, including Stopping,
        /// which one test has already closed.
        /// </summary>
        public void Dispose()
        {
            SCADA.Application.Instance().Dispose();
            foreach (ModbusSlave slave in Devices.Keys)
            {
                slave.Dispose();
            }
        }
    }

    public class GatewayTests : IClassFixture<GatewayFixture>
    {
        private readonly GatewayFixture gateway;

        /// <summary>
        /// Preset and Disabled are left out of the wait. Disabled is expected never to be polled.
        /// </summary>
        public GatewayTests(GatewayFixture gateway)
        {
            this.gateway = gateway;
            // Set up once the enabled devices are being polled.
            Assert.True(Program.Eventually(() => gateway.Little.Requests > 0 && gateway.Big.Requests > 0 && gateway.Stopping.Requests > 0));
        }

        private static bool Shows(OpcUaClient client, string variable, object value)
        {
            object read = client.Read("ns=2;s=Plant." + variable);
            // Arrays are compared element by element, because Equals on two arrays only compares
            // references. Every other value uses ordinary Equals, so the boxed type must match
            // too: a short 123 does not equal an int 123.
            return read is Array array ? ((System.Collections.IStructuralEquatable)array).Equals(value, System.Collections.StructuralComparisons.StructuralEqualityComparer) : Equals(read, value);
        }

        [Fact]
        public void DeviceValuesHeldBeforeTheStartReachTheVariablesWithTheirTypesAndStay()
        {
            ModbusSlave device = gateway.Preset;
            using (OpcUaClient client = Program.Connect(Program.Port))
            {
                // Int32 70000 reads as registers 2 and 3 holding 0x1170 and 0x0001, low word first
                // for a little-endian device. Float 2.5 is 0x40200000, held as 0x0000 then 0x4020.
                Func<bool> shown = () => Shows(client, "Preset.Level", (short)123) && Shows(client, "Preset.Count", 70000) &&
                    Shows(client, "Preset.Temp", 2.5f) && Shows(client, "Preset.Run", true) && Shows(client, "Preset.Table", new ushort[] { 7, 8, 9 });
                Assert.True(Program.Eventually(shown));
                // Ten samples about 150 ms apart cover several poll cycles. Each sample checks
                // that the values still show and that the slave's registers and coil have not been
                // overwritten.
                for (int sample = 0; sample < 10; sample++)
                {
                    Thread.Sleep(150);
                    Assert.True(shown());
                    Assert.Equal(gateway.Held, device.Registers.Take(13));
                    Assert.True(device.Coils[0]);
                }
            }
        }

        [Fact]
        public void AVariableUnderTheSecondTopElementIsMappedToo()
        {
            using (OpcUaClient client = Program.Connect(Program.Port))
            {
                Assert.True(Program.Eventually(() => Equals(client.Read("ns=2;s=Line2.Big.Level"), (short)77)));
            }
        }

        [Fact]
        public void VariablesWrittenByAClientReachTheDevice()
        {
            ModbusSlave device = gateway.Little;
            using (OpcUaClient client = Program.Connect(Program.Port))
            {
                // A short -5 reaches the slave as 0xFFFB.
                client.Write("ns=2;s=Plant.Little.Level", (short)-5);
                // -1.5f is 0xBFC00000, so register 4 gets the low word 0 and register 5 gets
                // 0xBFC0.
                client.Write("ns=2;s=Plant.Little.Temp", -1.5f);
                client.Write("ns=2;s=Plant.Little.Run", true);
                client.Write("ns=2;s=Plant.Little.Table", new ushort[] { 1, 2, 65535 });
            }
            // The writes travel on to the device asynchronously, so each register is polled with
            // Eventually rather than read once.
            Assert.True(Program.Eventually(() => device.Registers[0] == 0xFFFB));
            Assert.True(Program.Eventually(() => device.Registers[4] == 0 && device.Registers[5] == 0xBFC0));
            Assert.True(Program.Eventually(() => device.Coils[0]));
            Assert.True(Program.Eventually(() => device.Registers.Skip(10).Take(3).SequenceEqual(new ushort[] { 1, 2, 65535 })));
        }

        [Fact]
        public void The32BitWordOrderFollowsTheDevicesEndianType()
        {
            using (OpcUaClient client = Program.Connect(Program.Port))
            {
                client.Write("ns=2;s=Plant.Little.Count", 0x12345678);
                client.Write("ns=2;s=Plant.Big.Count", 0x12345678);
            }
            // 0x12345678 is split into words 0x1234 and 0x5678. Little puts the low word first at
            // register 2, and Big puts the high word first.
            Assert.True(Program.Eventually(() => gateway.Little.Registers[2] == 0x5678 && gateway.Little.Registers[3] == 0x1234));
            Assert.True(Program.Eventually(() => gateway.Big.Registers[2] == 0x1234 && gateway.Big.Registers[3] == 0x5678));
        }

        [Fact]
        public void ConnectedFollowsTheLinkAndADisabledDeviceIsNotPolled()
        {
            ModbusInfo stopping = gateway.Devices[gateway.Stopping];
            Assert.True(Program.Eventually(() => stopping.Connected));
            Assert.Contains(stopping, Program.Locator.ModbusConfigurationViewModel.ModbusInfoList);
            // Closing the slave ends its listener and open connections, so the gateway loses the
            // link and Connected is expected to turn false.
            gateway.Stopping.Dispose();
            Assert.True(Program.Eventually(() => !stopping.Connected));

            // Disabled was saved with IsEnabled false, so no request may ever reach it.
            Assert.Equal(0, gateway.Disabled.Requests);
        }
    }
}
