using System;
using System.IO;
using System.Linq;
using OpcUaGateway.Common;
using OpcUaGateway.Entity;
using OpcUaGateway.Manager;
using OpcUaGateway.ViewModel;
using Xunit;

namespace OpcUaGateway.Tests
{
    /// <summary> The Modbus device list and the node tree editor, on the program's database and node file. </summary>
    public class DeviceAndNodeTests
    {
        private const string Nodes =
            "<TopElement Name=\"Plant\" Description=\"top\"><Folder Name=\"Area\" Description=\"a\"><Folder Name=\"Cell\">" +
            "<Element Name=\"Code\" Description=\"\" DataType=\"String\" Writable=\"1\" Array=\"-1\" DefaultValue=\"\" " +
            "ModbusId=\"3\" ModbusRegisterType=\"InputRegister\" ModbusAddress=\"7\" StringLen=\"10\" />" +
            "</Folder></Folder></TopElement>";

        private readonly ViewModelLocator locator = Program.Locator;

        private static ModbusInfo Device(ModbusType type, string ip, int port, string com)
        {
            return new ModbusInfo { EquipName = "device-" + Guid.NewGuid().ToString("N"), ModbusType = type, IP = ip, Port = port, Com = com };
        }

        [Fact]
        public void SavingADeviceAddsItEverywhereAndSavingAgainUpdatesIt()
        {
            ModbusInfo device = Device(ModbusType.ModbusTcp, "127.0.0.1", 1502, null);
            var page = new ModbusViewModel(device);
            page.SaveModbusCommand.Execute(null);

            Assert.True(device.Id > 0);
            Assert.Contains(device, locator.ModbusConfigurationViewModel.ModbusInfoList);
            Assert.Contains(locator.NodeManageViewModel.ModbusItems, m => m.Id == device.Id);

            // Saving again on the same page updates the device it added.
            page.SaveModbusCommand.Execute(null);
            Assert.Single(new ModbusManager().GetModbuses(), m => m.EquipName == device.EquipName);
            Assert.Single(locator.ModbusConfigurationViewModel.ModbusInfoList, m => m == device);

            device.EquipName = "renamed";
            device.IsEnabled = false;
            new ModbusViewModel(device, false).SaveModbusCommand.Execute(null);
            var manager = new ModbusManager();
            Assert.Equal("renamed", manager.GetModbuses().Single(m => m.Id == device.Id).EquipName);
            Assert.DoesNotContain(locator.NodeManageViewModel.ModbusItems, m => m.Id == device.Id);
            Assert.Contains(new ModbusConfigurationViewModel().ModbusInfoList, m => m.Id == device.Id && m.IsEnabled == false);

            manager.Delete(device);
            Assert.DoesNotContain(manager.GetModbuses(), m => m.Id == device.Id);
        }

        [Fact]
        public void ADeviceWithoutItsAddressIsRefusedAndNotSaved()
        {
            var manager = new ModbusManager();
            int saved = manager.GetModbuses().Count;
            foreach (ModbusInfo device in new[]
            {
                Device(ModbusType.ModbusTcp, null, 502, null),
                Device(ModbusType.ModbusUdp, "127.0.0.1", 0, null),
                Device(ModbusType.ModbusRtu, null, 0, null)
            })
            {
                new ModbusViewModel(device).SaveModbusCommand.Execute(null);
                Assert.Equal(0, device.Id);
            }
            Assert.Equal(saved, manager.GetModbuses().Count);
        }

        private static NodeManageViewModel Load()
        {
            var nodes = new NodeManageViewModel(new Logger());
            nodes.LoadNodeXml();
            return nodes;
        }

        private static NodeClass Child(NodeClass parent, string name)
        {
            return parent.NodeList.Single(n => n.Name == name);
        }

        [Fact]
        public void TheTreeIsLoadedFromTheNodeFile()
        {
            _ = locator;
            Program.WriteNodes(Nodes);
            NodeClass plant = Assert.Single(Load().Nodes);
            NodeClass area = Child(plant, "Area");
            var code = (Element)Child(Child(area, "Cell"), "Code");

            Assert.Equal("top", plant.Description);
            Assert.IsType<ObjectClass>(area);
            Assert.Equal("String", code.DataType);
            Assert.Equal("-1", code.Array);
            Assert.Equal(3, code.ModbusId);
            Assert.Equal(ModbusRegisterType.InputRegister, code.ModbusRegisterType);
            Assert.Equal(7, code.ModbusAddress);
            Assert.Equal(10, code.StringLength);
        }

        [Fact]
        public void AddedNodesAreSavedUnderTheSelectedNode()
        {
            _ = locator;
            Program.WriteNodes(Nodes);
            NodeManageViewModel nodes = Load();
            nodes.SelectedNodeCommand.Execute(Child(nodes.Nodes[0], "Area"));
            nodes.AddObjectClassCommand.Execute(null);
            nodes.CurrentNode.Name = "Tank";
            nodes.SaveNodeCommand.Execute(null);
            Assert.False(nodes.IsEdit);

            nodes.AddElementCommand.Execute(null);
            nodes.CurrentNode.Name = "Level";
            nodes.CurrentNode.DataType = "Float";
            nodes.CurrentNode.Array = "-1";
            nodes.CurrentNode.Writable = "1";
            nodes.CurrentNode.ModbusAddress = 4;
            nodes.SaveNodeCommand.Execute(null);

            nodes.SelectedNodeCommand.Execute(Child(Child(nodes.Nodes[0], "Area"), "Tank"));
            nodes.AddNodeClassCommand.Execute(null);
            nodes.CurrentNode.Name = "Group";
            nodes.SaveNodeCommand.Execute(null);

            NodeClass tank = Child(Child(Load().Nodes[0], "Area"), "Tank");
            var level = (Element)Child(tank, "Level");
            Assert.Equal("Float", level.DataType);
            Assert.Equal("1", level.Writable);
            Assert.Equal(4, level.ModbusAddress);
            Assert.Equal("Group", Child(tank, "Group").Name);
        }

        [Fact]
        public void SaveWithNothingSelectedKeepsTheTreeAndAFailedWriteKeepsTheEditOpen()
        {
            _ = locator;
            Program.WriteNodes(Nodes);
            NodeManageViewModel nodes = Load();
            nodes.SelectedNodeCommand.Execute(null);
            nodes.SaveNodeCommand.Execute(null);
            Assert.Equal("Plant", Assert.Single(Load().Nodes).Name);

            nodes.SelectedNodeCommand.Execute(nodes.Nodes[0]);
            nodes.AddObjectClassCommand.Execute(null);
            nodes.CurrentNode.Name = "Tank";
            File.Delete(BConstants.PathXML);
            Directory.CreateDirectory(BConstants.PathXML);
            try
            {
                nodes.SaveNodeCommand.Execute(null);
                Assert.True(nodes.IsEdit);
                Assert.True(nodes.IsNewNode);
            }
            finally
            {
                Directory.Delete(BConstants.PathXML);
                Program.WriteNodes(Nodes);
            }
        }

        [Fact]
        public void CancelPutsTheFieldsBackThatEditFound()
        {
            _ = locator;
            Program.WriteNodes(Nodes);
            NodeManageViewModel nodes = Load();
            var code = (Element)Child(Child(Child(nodes.Nodes[0], "Area"), "Cell"), "Code");
            nodes.SelectedNodeCommand.Execute(code);
            nodes.EditNodeCommand.Execute(null);
            code.Name = "Renamed";
            code.StringLength = 3;
            code.Description = "changed";
            code.DataType = "Int32";
            code.ModbusAddress = 99;
            code.ModbusRegisterType = ModbusRegisterType.Coil;
            nodes.CancelUpdateCommand.Execute(null);

            Assert.False(nodes.IsEdit);
            Assert.Equal("Code", code.Name);
            Assert.Equal(10, code.StringLength);
            Assert.Equal("", code.Description);
            Assert.Equal("String", code.DataType);
            Assert.Equal(7, code.ModbusAddress);
            Assert.Equal(ModbusRegisterType.InputRegister, code.ModbusRegisterType);
        }

        [Fact]
        public void SaveRefusesAnIncompleteNodeAndWritesNothing()
        {
            _ = locator;
            Program.WriteNodes(Nodes);
            string file = File.ReadAllText(BConstants.PathXML);
            NodeManageViewModel nodes = Load();
            NodeClass cell = Child(Child(nodes.Nodes[0], "Area"), "Cell");

            // A String variable mapped to a device needs a string length.
            nodes.SelectedNodeCommand.Execute(Child(cell, "Code"));
            nodes.CurrentNode.StringLength = 0;
            nodes.SaveNodeCommand.Execute(null);

            // A new node needs a name; a new variable needs DataType and Array.
            foreach (Action<NodeClass> fill in new Action<NodeClass>[]
            {
                n => { n.DataType = "Int16"; n.Array = "-1"; },
                n => { n.Name = "NoType"; n.Array = "-1"; },
                n => { n.Name = "NoArray"; n.DataType = "Int16"; }
            })
            {
                nodes.SelectedNodeCommand.Execute(cell);
                nodes.AddElementCommand.Execute(null);
                fill(nodes.CurrentNode);
                nodes.SaveNodeCommand.Execute(null);
                Assert.True(nodes.IsEdit);
            }
            Assert.Equal(file, File.ReadAllText(BConstants.PathXML));
        }
    }
}
