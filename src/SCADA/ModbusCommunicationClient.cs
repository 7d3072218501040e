/*
 * Wraps one EasyModbus client so that gateway nodes can be read and written by Modbus register
 * type and node data type, over TCP, UDP or a serial line. Either constructor builds the
 * underlying client and fixes the word order used for every conversion between registers and
 * 32-bit or 64-bit values. Connect must be called before reads or writes, and Dispose disconnects
 * and clears the client. ReadValue(Node) chooses a read call from the node's register type, reads
 * the needed number of 16-bit registers and converts them into node.Value. Write does the reverse,
 * packing the value into registers or coils before sending. Most holding-register array reads and
 * most multi-register writes go through two helpers that split a transfer into chunks of at most
 * 123 registers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace OpcUaGateway.SCADA
{
    /// <summary>
    /// Each instance owns one EasyModbus client. After Dispose that field is null, so any later
    /// call on the same instance dereferences null and throws.
    /// </summary>
    public class ModbusCommunicationClient : ICommunicationClient, IDisposable
    {
        /// <summary>
        /// Created by one of the two constructors and set to null by Dispose. Every read, write and
        /// connection call goes through this instance.
        /// </summary>
        private EasyModbus.ModbusClient modbusClient;

        private int reconnectTime = 0;

        /// <summary>
        /// Word order passed to every EasyModbus conversion for floats, doubles and 32-bit or
        /// 64-bit integers. It has no effect on single-register, boolean or string values, which
        /// are converted without it.
        /// </summary>
        private EasyModbus.ModbusClient.RegisterOrder registerOrder;

        /// <summary>
        /// Network constructor: no connection is opened here. highLowBit is cast straight to the
        /// RegisterOrder enum with no range check, so a number outside the enum's members is stored
        /// as an undefined enum value.
        /// </summary>
        public ModbusCommunicationClient(string ip, int port, byte slaveId, int highLowBit = 0, bool udpFlag = false)
        {
            // UDPFlag chooses UDP instead of TCP for the same ip and port. UnitIdentifier carries
            // slaveId in each request.
            modbusClient = new EasyModbus.ModbusClient(ip, port) { UDPFlag = udpFlag, UnitIdentifier = slaveId };
            registerOrder = (EasyModbus.ModbusClient.RegisterOrder)highLowBit;
        }

        /// <summary>
        /// Plain get/set over reconnectTime, starting at 0, with no validation of the value.
        /// </summary>
        public int ReconnectTime
        {
            get
            {
                return reconnectTime;
            }
            set
            {
                reconnectTime = value;
            }
        }
        /// <summary>
        /// Serial-line constructor: the port name, baud rate, stop bits and parity configure the
        /// serial connection. highLowBit maps to the word order exactly as in the network
        /// constructor.
        /// </summary>
        public ModbusCommunicationClient(string serialPort, byte slaveId, int baudRate, System.IO.Ports.StopBits stopBits, System.IO.Ports.Parity parity, int highLowBit = 0)
        {
            modbusClient = new EasyModbus.ModbusClient(serialPort) { Parity = parity, UnitIdentifier = slaveId, Baudrate = baudRate, StopBits = stopBits };
            registerOrder = (EasyModbus.ModbusClient.RegisterOrder)highLowBit;
        }

        /// <summary>
        /// Reports the underlying client's connection state without contacting the device.
        /// </summary>
        public bool Connected { get => modbusClient.Connected; }

        /// <summary>
        /// Opens the TCP, UDP or serial connection configured in the constructor. ReadValue and
        /// Write issue requests directly and assume this has already been done.
        /// </summary>
        public void Connect()
        {
            modbusClient.Connect();
        }

        /// <summary>
        /// Disconnect runs before the field is cleared, so the open connection is closed and not
        /// just released as a reference.
        /// </summary>
        public void Dispose()
        {
            modbusClient.Disconnect();
            modbusClient = null;
        }

        /// <summary>
        /// Dispatches on register type, then data type, then IsArrary, and stores the converted
        /// result in node.Value. A combination that matches no branch sends no request and leaves
        /// node.Value unchanged. Exceptions from the client propagate to the caller.
        /// </summary>
        public void ReadValue(Node node)
        {
            if (node.ModbusRegisterType == ModbusRegisterType.Coil)
            {
                if (node.DataType == DataType.Boolean)
                {
                    if (!node.IsArrary)
                    {
                        // A single coil reads one bit and stores element 0 as a bool.
                        node.Value = modbusClient.ReadCoils(node.NumericIdentifier, 1)[0];
                    }
                    else
                    {
                        // A coil array stores the bool[] of ArraryLength coils exactly as the
                        // client returns it.
                        node.Value = modbusClient.ReadCoils(node.NumericIdentifier, node.ArraryLength);
                    }
                }
            }
            else if (node.ModbusRegisterType == ModbusRegisterType.HoldingRegister || node.ModbusRegisterType == ModbusRegisterType.InputRegister)
            {
                // Booleans kept in registers are packed 16 per register, least significant bit
                // first, so element k is bit k % 16 of register k / 16.
                if (node.DataType == DataType.Boolean)
                {
                    if (node.IsArrary)
                    {
                        // Ceiling of ArraryLength / 16. For example, 20 booleans give 20 / 16 = 1
                        // with remainder 4, so 2 registers are read.
                        int registerLength = node.ArraryLength % 16 > 0 ? node.ArraryLength / 16 + 1 : node.ArraryLength / 16;
                        // Holding registers go through ModbusRead_internal, which splits requests
                        // larger than 123 registers. Input registers are requested in one call.
                        int[] bitInt = node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? ModbusRead_internal(node.NumericIdentifier, registerLength) : modbusClient.ReadInputRegisters(node.NumericIdentifier, registerLength);
                        // Sized to whole registers: with 2 registers this holds 32 bits, even
                        // though only 20 are needed.
                        bool[] bitArray = new bool[registerLength * 16];
                        for (int i = 0; i < bitInt.Length; i++)
                        {
                            for (int j = 0; j < 16; j++)
                            {
                                // Shift and mask pick bit j of register i. A register value of 5
                                // sets bits 0 and 2, so elements 16i and 16i + 2 become true.
                                bitArray[i * 16 + j] = ((bitInt[i] >> j) & 1) == 1;
                            }
                        }
                        // Only the first ArraryLength bits are kept. With 20 booleans, bits 20 to
                        // 31 of the packed data are dropped.
                        bool[] boolValues = new bool[node.ArraryLength];
                        for (int i = 0; i < node.ArraryLength; i++)
                        {
                            boolValues[i] = bitArray[i];
                        }
                        node.Value = boolValues;
                    }
                    else
                    {
                        int[] bitInt = node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier, 1) : modbusClient.ReadInputRegisters(node.NumericIdentifier, 1);
                        // A single boolean takes bit 0 of one register and ignores the other bits,
                        // so a register value of 2 reads as false and 3 reads as true.
                        node.Value = ((bitInt[0] >> 0) & 1) == 1;
                    }
                }
                else if (node.DataType == DataType.Int16 || node.DataType == DataType.UInt16 || node.DataType == DataType.Byte || node.DataType == DataType.SByte)
                {
                    // Each element of these types takes one whole register, so ArraryLength
                    // registers are read.
                    if (node.IsArrary)
                    {
                        int[] intValue = node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? ModbusRead_internal(node.NumericIdentifier, node.ArraryLength) : modbusClient.ReadInputRegisters(node.NumericIdentifier, node.ArraryLength);
                        // A null or empty result leaves node.Value unchanged.
                        if (intValue != null && intValue.Length > 0)
                        {
                            if (node.DataType == DataType.Int16)
                            {
                                // The cast keeps the low 16 bits. A register whose bits are all
                                // set reads as -1 here and as 65535 in the UInt16 branch.
                                var values = new short[intValue.Length];
                                for (int i = 0; i < intValue.Length; i++)
                                {
                                    values[i] = (short)intValue[i];
                                }
                                node.Value = values;
                            }
                            else if (node.DataType == DataType.UInt16)
                            {
                                var values = new ushort[intValue.Length];
                                for (int i = 0; i < intValue.Length; i++)
                                {
                                    values[i] = (ushort)intValue[i];
                                }
                                node.Value = values;
                            }
                            else if (node.DataType == DataType.Byte)
                            {
                                // Byte and SByte keep only the low 8 bits of each register and
                                // discard the high byte. A register value of 0x0180 becomes 128 as
                                // a byte and -128 as an sbyte.
                                var values = new byte[intValue.Length];
                                for (int i = 0; i < intValue.Length; i++)
                                {
                                    values[i] = (byte)intValue[i];
                                }
                                node.Value = values;
                            }
                            else if (node.DataType == DataType.SByte)
                            {
                                var values = new sbyte[intValue.Length];

                                for (int i = 0; i < intValue.Length; i++)
                                {
                                    values[i] = (sbyte)intValue[i];
                                }
                                node.Value = values;
                            }
                        }
                    }
                    else
                    {
                        // Non-array small integers read one register and apply the same truncating
                        // casts as the array branch.
                        if (node.DataType == DataType.Int16)
                            node.Value = (short)(node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier, 1)[0] : modbusClient.ReadInputRegisters(node.NumericIdentifier, 1)[0]);
                        else if (node.DataType == DataType.UInt16)
                            node.Value = (ushort)(node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier, 1)[0] : modbusClient.ReadInputRegisters(node.NumericIdentifier, 1)[0]);
                        else if (node.DataType == DataType.Byte)
                            node.Value = (byte)(node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier, 1)[0] : modbusClient.ReadInputRegisters(node.NumericIdentifier, 1)[0]);
                        else if (node.DataType == DataType.SByte)
                            node.Value = (sbyte)(node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier, 1)[0] : modbusClient.ReadInputRegisters(node.NumericIdentifier, 1)[0]);
                    }
                }
                else if (node.DataType == DataType.Float || node.DataType == DataType.Int32 || node.DataType == DataType.UInt32)
                {
                    if (!node.IsArrary)
                    {
                        // A 32-bit value spans two consecutive registers, and registerOrder
                        // decides which of the two holds the high word.
                        var intValue = node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier, 2) : modbusClient.ReadInputRegisters(node.NumericIdentifier, 2);
                        if (node.DataType == DataType.Float)
                            node.Value = EasyModbus.ModbusClient.ConvertRegistersToFloat(intValue, registerOrder);
                        else if (node.DataType == DataType.Int32)
                            node.Value = EasyModbus.ModbusClient.ConvertRegistersToInt(intValue, registerOrder);
                        else if (node.DataType == DataType.UInt32)
                            node.Value = (UInt32)EasyModbus.ModbusClient.ConvertRegistersToInt(intValue, registerOrder);

                    }
                    else
                    {
                        // Arrays read 2 × ArraryLength registers. Element i uses offsets 2i and 2i
                        // + 1, so element 3 uses registers 6 and 7.
                        int[] intValue = node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? ModbusRead_internal(node.NumericIdentifier, 2 * node.ArraryLength) : modbusClient.ReadInputRegisters(node.NumericIdentifier, 2 * node.ArraryLength);
                        if (node.DataType == DataType.Float)
                        {
                            var values = new float[node.ArraryLength];
                            for (int i = 0; i < node.ArraryLength; i++)
                            {
                                var regdata = new int[] { intValue[2 * i], intValue[2 * i + 1] };
                                values[i] = EasyModbus.ModbusClient.ConvertRegistersToFloat(regdata, registerOrder);
                            }
                            node.Value = values;
                        }
                        else if (node.DataType == DataType.Int32)
                        {
                            var values = new int[node.ArraryLength];
                            for (int i = 0; i < node.ArraryLength; i++)
                            {
                                var regdata = new int[] { intValue[2 * i], intValue[2 * i + 1] };
                                values[i] = EasyModbus.ModbusClient.ConvertRegistersToInt(regdata, registerOrder);
                            }
                            node.Value = values;
                        }
                        else if (node.DataType == DataType.UInt32)
                        {
                            var values = new UInt32[node.ArraryLength];
                            for (int i = 0; i < node.ArraryLength; i++)
                            {
                                var regdata = new int[] { intValue[2 * i], intValue[2 * i + 1] };
                                values[i] = (UInt32)EasyModbus.ModbusClient.ConvertRegistersToInt(regdata, registerOrder);
                            }
                            node.Value = values;
                        }

                    }
                }
                else if (node.DataType == DataType.Double || node.DataType == DataType.Int64 || node.DataType == DataType.UInt64)
                {
                    if (node.DataType == DataType.Double)
                    {
                        if (!node.IsArrary)
                        {
                            // A double spans four consecutive registers, ordered by registerOrder.
                            var intValue = node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier, 4) : modbusClient.ReadInputRegisters(node.NumericIdentifier, 4);
                            {
                                node.Value = EasyModbus.ModbusClient.ConvertRegistersToDouble(intValue, registerOrder);
                            }

                        }
                        else
                        {
                            // Element i uses offsets 4i to 4i + 3. For example, 10 doubles need 40
                            // registers, which fit in one request.
                            int[] intValue = node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? ModbusRead_internal(node.NumericIdentifier, 4 * node.ArraryLength) : modbusClient.ReadInputRegisters(node.NumericIdentifier, 4 * node.ArraryLength);
                            {
                                var values = new double[node.ArraryLength];

                                for (int i = 0; i < node.ArraryLength; i++)
                                {
                                    var regdata = new int[] { intValue[4 * i], intValue[4 * i + 1], intValue[4 * i + 2], intValue[4 * i + 3] };
                                    values[i] = EasyModbus.ModbusClient.ConvertRegistersToDouble(regdata, registerOrder);
                                }
                                node.Value = values;
                            }
                        }
                    }
                    else if (node.DataType == DataType.Int64 || node.DataType == DataType.UInt64)
                    {
                        if (!node.IsArrary)
                        {
                            // Int64 and UInt64 also take four registers each. The UInt64 case
                            // reinterprets the signed long, so -1 becomes 18446744073709551615.
                            var intValue = node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier, 4) : modbusClient.ReadInputRegisters(node.NumericIdentifier, 4);
                            if (node.DataType == DataType.Int64)
                                node.Value = EasyModbus.ModbusClient.ConvertRegistersToLong(intValue, registerOrder);
                            else if (node.DataType == DataType.UInt64)
                                node.Value = (UInt64)EasyModbus.ModbusClient.ConvertRegistersToLong(intValue, registerOrder);
                        }
                        else
                        {
                            // Arrays of 64-bit integers read 4 × ArraryLength registers. For
                            // holding registers, 40 values need 160 registers, read by the helper
                            // as 123 and then 37.
                            int[] intValue = node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? ModbusRead_internal(node.NumericIdentifier, 4 * node.ArraryLength) : modbusClient.ReadInputRegisters(node.NumericIdentifier, 4 * node.ArraryLength);

                            if (node.DataType == DataType.Int64)
                            {
                                var values = new Int64[node.ArraryLength];
                                for (int i = 0; i < node.ArraryLength; i++)
                                {
                                    var regdata = new int[] { intValue[4 * i], intValue[4 * i + 1], intValue[4 * i + 2], intValue[4 * i + 3] };
                                    values[i] = EasyModbus.ModbusClient.ConvertRegistersToLong(regdata, registerOrder);
                                }
                                node.Value = values;
                            }
                            else if (node.DataType == DataType.UInt64)
                            {
                                var values = new UInt64[node.ArraryLength];

                                for (int i = 0; i < node.ArraryLength; i++)
                                {
                                    var regdata = new int[] { intValue[4 * i], intValue[4 * i + 1], intValue[4 * i + 2], intValue[4 * i + 3] };
                                    values[i] = (UInt64)EasyModbus.ModbusClient.ConvertRegistersToLong(regdata, registerOrder);
                                }
                                node.Value = values;
                            }
                        }
                    }
                }
                else if (node.DataType == DataType.String)
                {
                    if (!node.IsArrary)
                    {
                        // Two characters are packed per register, with the count rounded up.
                        // StringLength 5 gives 5 / 2 + 5 % 2 = 3 registers, and 5 + 1 = 6
                        // characters are decoded from them.
                        var stringValue = EasyModbus.ModbusClient.ConvertRegistersToString(node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier, node.StringLength / 2 + node.StringLength % 2) : modbusClient.ReadInputRegisters(node.NumericIdentifier, node.StringLength / 2 + node.StringLength % 2), 0, node.StringLength + node.StringLength % 2);
                        // Everything from the first NUL onward is removed. This strips the NUL
                        // padding that Write adds to short strings.
                        var nulIndex = stringValue.IndexOf('\0');
                        if (nulIndex >= 0)
                        {
                            stringValue = stringValue.Substring(0, nulIndex);
                        }
                        node.Value = stringValue;
                    }
                    else
                    {
                        // registerCount is the per-element register count, rounded up exactly as
                        // in the single-string case.
                        int registerCount = node.StringLength / 2 + node.StringLength % 2;
                        int totalRegCount = registerCount * node.ArraryLength;
                        int[] intValue;
                        // String arrays are chunked here at 120 registers per request, separately
                        // from ModbusRead_internal's 123-register chunks.
                        if (totalRegCount > 120)
                        {
                            // Ceiling of totalRegCount / 120. For example, 250 registers give 2
                            // with remainder 10, so 3 requests are made.
                            int count = totalRegCount % 120 > 0 ? totalRegCount / 120 + 1 : totalRegCount / 120;
                            IList<int> datas = new List<int>();
                            for (int i = 0; i < count; i++)
                            {
                                // Only the last request is shorter, reading totalRegCount % 120
                                // registers (10 in that example). When the total is a multiple of
                                // 120, every request reads 120.
                                if (totalRegCount % 120 > 0 && i == count - 1)
                                {
                                    // Chunk i starts at NumericIdentifier + 120i, so the collected
                                    // values stay in address order.
                                    foreach (var item in node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier + i * 120, totalRegCount % 120) : modbusClient.ReadInputRegisters(node.NumericIdentifier + i * 120, totalRegCount % 120))
                                    {
                                        datas.Add(item);
                                    }
                                }
                                else
                                {
                                    foreach (var item in node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier + i * 120, 120) : modbusClient.ReadInputRegisters(node.NumericIdentifier + i * 120, 120))
                                    {
                                        datas.Add(item);
                                    }
                                }
                            }
                            intValue = datas.ToArray();
                        }
                        else
                        {
                            // At most 120 registers are read in a single request.
                            intValue = node.ModbusRegisterType == ModbusRegisterType.HoldingRegister ? modbusClient.ReadHoldingRegisters(node.NumericIdentifier, totalRegCount) : modbusClient.ReadInputRegisters(node.NumericIdentifier, totalRegCount);
                        }


                        string[] stringValues = new string[node.ArraryLength];
                        for (int i = 0; i < node.ArraryLength; i++)
                        {
                            // Element i starts at register registerCount × i and decodes
                            // StringLength rounded up to an even number of characters. With
                            // StringLength 5, element 2 starts at register 6 and decodes 6
                            // characters.
                            var stringValue = EasyModbus.ModbusClient.ConvertRegistersToString(intValue, registerCount * i, node.StringLength + node.StringLength % 2);
                            // NUL trimming is applied to each element separately, so padding in
                            // one element does not affect the next.
                            var nulIndex = stringValue.IndexOf('\0');
                            if (nulIndex >= 0)
                            {
                                stringValue = stringValue.Substring(0, nulIndex);
                            }
                            stringValues[i] = stringValue;
                        }
                        node.Value = stringValues;
                    }
                }

            }
        }

        /// <summary>
        /// Modbus 没有订阅，节点都靠轮询读取
        /// </summary>
        public void ReceiveNotifications(List<Node> nodes)
        {
        }

        /// <summary>
        /// 按寄存器类型名读取：args 为起始地址和数量
        /// </summary>
        public T ReadValue<T>(string stringIdentifier, int[] args)
        {
            // Enum.Parse needs stringIdentifier to be a ModbusRegisterType member name and throws
            // on other text. T must match the returned type (bool[] for coils, int[] for
            // registers), or the cast throws InvalidCastException.
            switch ((ModbusRegisterType)Enum.Parse(typeof(ModbusRegisterType), stringIdentifier))
            {
                case ModbusRegisterType.Coil:
                    return (T)(object)modbusClient.ReadCoils(args[0], args[1]);
                case ModbusRegisterType.HoldingRegister:
                    // Holding registers go through ModbusRead_internal, so counts above 123 are
                    // split into several requests.
                    return (T)(object)ModbusRead_internal(args[0], args[1]);
                case ModbusRegisterType.InputRegister:
                    return (T)(object)modbusClient.ReadInputRegisters(args[0], args[1]);
                // DiscreteInput and any other parsed member end here and throw before any request
                // is sent.
                default:
                    throw new Exception(PririNor.MultiLanguage.str.u4e0du652fu6301u7684u6570u636eu7c7bu578b);
            }
        }

        /// <summary>
        /// Each branch unboxes value with a direct cast to the type it expects, such as float[] for
        /// a Float array. A value of another runtime type throws InvalidCastException before
        /// anything is sent.
        /// </summary>
        public void Write<T>(Node node, T value)
        {
            if (node.ModbusRegisterType == ModbusRegisterType.Coil)
            {
                if (node.DataType == DataType.Boolean)
                {
                    if (!node.IsArrary)
                    {
                        // A single coil is written with one single-coil request.
                        modbusClient.WriteSingleCoil(node.NumericIdentifier, (bool)(object)value);
                    }
                    else
                    {
                        // The coil array's own length decides how many coils are written, starting
                        // at NumericIdentifier.
                        modbusClient.WriteMultipleCoils(node.NumericIdentifier, (bool[])(object)value);
                    }
                }
                else
                {
                    // A coil only holds bits, so any non-Boolean data type is refused.
                    throw new Exception(PririNor.MultiLanguage.str.u4e0du652fu6301u7684u6570u636eu7c7bu578b);
                }
            }
            else if (node.ModbusRegisterType == ModbusRegisterType.DiscreteInput || node.ModbusRegisterType == ModbusRegisterType.InputRegister)
            {
                // Discrete inputs and input registers are read-only in Modbus, so the write is
                // refused before any request is sent.
                throw new Exception(PririNor.MultiLanguage.str.u6b64u5bc4u5b58u5668u4ec5u652fu6301u8bfbu53d6u64cdu4f5c);
            }
            else
            {
                // A register type that is none of the ones checked above falls through here, and
                // nothing is written.
                if (node.ModbusRegisterType == ModbusRegisterType.HoldingRegister)
                {
                    if (node.DataType == DataType.Boolean)
                    {
                        if (node.IsArrary)
                        {
                            // Same 16-flags-per-register ceiling as in ReadValue, computed from
                            // ArraryLength rather than from the length of the given array.
                            int registerLength = node.ArraryLength % 16 > 0 ? node.ArraryLength / 16 + 1 : node.ArraryLength / 16;
                            int[] intValues = new int[registerLength];
                            bool[] boolValues = new bool[registerLength * 16];
                            var objs = (bool[])(object)value;

                            // Input shorter than the packed width leaves the remaining bits false.
                            // Input longer than it is cut off, so 20 flags occupy 2 registers with
                            // bits 20 to 31 zero.
                            for (int i = 0; i < boolValues.Length && i < objs.Length; i++)
                                boolValues[i] = objs[i];
                            int index = 0;
                            for (int i = 0; i < intValues.Length; i++)
                            {
                                for (int j = 0; j < 16; j++)
                                {
                                    if (boolValues[index])
                                        intValues[i] = intValues[i] | (1 << j);
                                    index++;
                                }
                            }
                            // The packed registers go out in one request, without
                            // ModbusWrite_internal's chunking.
                            modbusClient.WriteMultipleRegisters(node.NumericIdentifier, intValues);
                        }
                        else
                        {
                            // A single boolean overwrites the whole register with 1 or 0. Any
                            // other bits in that register are cleared.
                            int intValue = (bool)(object)value ? 1 : 0;
                            modbusClient.WriteSingleRegister(node.NumericIdentifier, intValue);
                        }
                    }
                    else if (node.DataType == DataType.Int16 || node.DataType == DataType.UInt16 || node.DataType == DataType.SByte || node.DataType == DataType.Byte)
                    {
                        if (node.IsArrary)
                        {
                            // value is boxed once so it can be cast to the array type that matches
                            // DataType.
                            object v = value;
                            int[] intValue = null;
                            if (node.DataType == DataType.Int16)
                            {
                                var values = (short[])v;
                                intValue = new int[values.Length];
                                for (int i = 0; i < values.Length; i++)
                                {
                                    // Each element widens to int unchanged and occupies one
                                    // register in the request.
                                    intValue[i] = values[i];
                                }
                            }
                            else if (node.DataType == DataType.UInt16)
                            {
                                var values = (ushort[])v;
                                intValue = new int[values.Length];
                                for (int i = 0; i < values.Length; i++)
                                {
                                    intValue[i] = values[i];
                                }
                            }
                            else if (node.DataType == DataType.Byte)
                            {
                                var values = (byte[])v;
                                intValue = new int[values.Length];
                                for (int i = 0; i < values.Length; i++)
                                {
                                    intValue[i] = values[i];
                                }
                            }
                            else if (node.DataType == DataType.SByte)
                            {
                                var values = (sbyte[])v;
                                intValue = new int[values.Length];
                                for (int i = 0; i < values.Length; i++)
                                {
                                    intValue[i] = values[i];
                                }
                            }
                            // Sent through ModbusWrite_internal, so arrays longer than 123
                            // registers are split into several requests.
                            ModbusWrite_internal(node, intValue);
                        }
                        else
                        {
                            object v = value;
                            if (node.DataType == DataType.Int16)
                            {
                                // Non-array small integers write one register with a
                                // single-register request.
                                modbusClient.WriteSingleRegister(node.NumericIdentifier, (short)v);
                            }
                            else if (node.DataType == DataType.UInt16)
                            {
                                modbusClient.WriteSingleRegister(node.NumericIdentifier, (ushort)v);
                            }
                            else if (node.DataType == DataType.Byte)
                            {
                                modbusClient.WriteSingleRegister(node.NumericIdentifier, (byte)v);
                            }
                            else if (node.DataType == DataType.SByte)
                            {
                                modbusClient.WriteSingleRegister(node.NumericIdentifier, (sbyte)v);
                            }
                        }
                    }
                    else if (node.DataType == DataType.Float)
                    {
                        int[] intValue;
                        if (!node.IsArrary)
                        {
                            // A float becomes two registers, ordered by registerOrder.
                            intValue = EasyModbus.ModbusClient.ConvertFloatToRegisters((float)(object)value, registerOrder);
                        }
                        else
                        {
                            IList<int> ints = new List<int>();

                            foreach (var item in (float[])(object)value)
                            {
                                // Each float appends its two registers in sequence, so element i
                                // lands at offsets 2i and 2i + 1, matching the read layout.
                                foreach (var num in EasyModbus.ModbusClient.ConvertFloatToRegisters(item, registerOrder))
                                {
                                    ints.Add(num);
                                }
                            }
                            intValue = ints.ToArray();
                        }
                        ModbusWrite_internal(node, intValue);
                    }
                    else if (node.DataType == DataType.Int32 || node.DataType == DataType.UInt32)
                    {
                        int[] intValue;
                        if (!node.IsArrary)
                        {
                            object v = value;
                            if (node.DataType == DataType.Int32)
                                intValue = EasyModbus.ModbusClient.ConvertIntToRegisters((int)v, registerOrder);
                            else
                                intValue = EasyModbus.ModbusClient.ConvertIntToRegisters((int)(UInt32)v, registerOrder);
                        }
                        else
                        {
                            if (node.DataType == DataType.Int32)
                            {
                                IList<int> ints = new List<int>();

                                foreach (var item in (int[])(object)value)
                                {
                                    foreach (var num in EasyModbus.ModbusClient.ConvertIntToRegisters(item, registerOrder))
                                    {
                                        ints.Add(num);
                                    }
                                }
                                intValue = ints.ToArray();
                            }
                            else
                            {
                                IList<int> ints = new List<int>();

                                foreach (var item in (UInt32[])(object)value)
                                {
                                    // Each UInt32 element is reinterpreted as int, as in the
                                    // single-value case, before being split into two registers.
                                    foreach (var num in EasyModbus.ModbusClient.ConvertIntToRegisters((int)item, registerOrder))
                                    {
                                        ints.Add(num);
                                    }
                                }
                                intValue = ints.ToArray();
                            }
                        }
                        ModbusWrite_internal(node, intValue);
                    }
                    else if (node.DataType == DataType.Double)
                    {
                        int[] intValue;
                        if (!node.IsArrary)
                        {
                            // A double becomes four registers, ordered by registerOrder.
                            intValue = EasyModbus.ModbusClient.ConvertDoubleToRegisters((double)(object)value, registerOrder);
                        }
                        else
                        {
                            IList<int> doubleToInts = new List<int>();

                            foreach (var item in (double[])(object)value)
                            {
                                // Each double appends four registers, so element i starts at
                                // offset 4i.
                                foreach (var num in EasyModbus.ModbusClient.ConvertDoubleToRegisters(item, registerOrder))
                                {
                                    doubleToInts.Add(num);
                                }
                            }
                            intValue = doubleToInts.ToArray();
                        }
                        ModbusWrite_internal(node, intValue);
                    }
                    else if (node.DataType == DataType.Int64 || node.DataType == DataType.UInt64)
                    {
                        int[] intValue;
                        if (!node.IsArrary)
                        {
                            object v = value;
                            if (node.DataType == DataType.Int64)
                                intValue = EasyModbus.ModbusClient.ConvertLongToRegisters((long)v, registerOrder);
                            else
                            {
                                // UInt64 is reinterpreted as long before being converted to four
                                // registers.
                                intValue = EasyModbus.ModbusClient.ConvertLongToRegisters((long)(UInt64)v, registerOrder);
                            }
                        }
                        else
                        {
                            if (node.DataType == DataType.UInt64)
                            {
                                IList<int> longToInt = new List<int>();

                                foreach (var item in (long[])(object)value)
                                {
                                    foreach (var num in EasyModbus.ModbusClient.ConvertLongToRegisters(item, registerOrder))
                                    {
                                        longToInt.Add(num);
                                    }
                                }
                                intValue = longToInt.ToArray();
                            }
                            else
                            {
                                IList<int> longToInt = new List<int>();

                                foreach (var item in (UInt64[])(object)value)
                                {
                                    foreach (var num in EasyModbus.ModbusClient.ConvertLongToRegisters((long)item, registerOrder))
                                    {
                                        longToInt.Add(num);
                                    }
                                }
                                intValue = longToInt.ToArray();
                            }
                        }
                        // The 64-bit array registers are sent in chunks of at most 123 through
                        // ModbusWrite_internal.
                        ModbusWrite_internal(node, intValue);
                    }
                    else if (node.DataType == DataType.String)
                    {
                        object v = value;
                        var dataValue = "";
                        if (!node.IsArrary)
                        {
                            dataValue = (string)v;
                            // PadRight followed by the length check forces exactly StringLength
                            // characters. With StringLength 5, "AB" becomes AB plus three NULs,
                            // and a longer string is cut to its first 5 characters.
                            dataValue = dataValue.PadRight(node.StringLength, '\0');
                            dataValue = dataValue.Length > node.StringLength ? dataValue.Substring(0, node.StringLength) : dataValue;
                        }
                        else
                        {
                            var datas = (string[])v;
                            // A null or empty array leaves dataValue empty.
                            if (datas != null && datas.Length > 0)
                            {
                                foreach (var item in datas)
                                {
                                    string str = item;
                                    str = str.PadRight(node.StringLength, '\0');
                                    str = str.Length > node.StringLength ? str.Substring(0, node.StringLength) : str;
                                    // An odd StringLength gets one more NUL so each element fills
                                    // whole registers. The next element then starts at
                                    // registerCount × i, where ReadValue looks for it.
                                    if (node.StringLength % 2 > 0)
                                        str = str + '\0';
                                    dataValue += str;
                                }
                            }

                        }
                        // The whole string is packed two characters per register and sent in one
                        // request, without the 123-register chunking.
                        var intValue = EasyModbus.ModbusClient.ConvertStringToRegisters(dataValue);
                        modbusClient.WriteMultipleRegisters(node.NumericIdentifier, intValue);
                    }
                }
            }
        }
        /// <summary>
        /// Modbus写入数据超过123长度分批写入
        /// </summary>
        /// <param name="node"></param>
        /// <param name="intValue"></param>
        private void ModbusWrite_internal(Node node, int[] intValue)
        {
            // 123 is the Modbus limit on registers per Write Multiple Registers request. For
            // example, 300 registers give lessLen 54 and forCount 3: writes of 123 at the start,
            // 123 at start + 123 and 54 at start + 246.
            if (intValue.Length > 123)
            {
                // One buffer is reused for every full chunk, with each copy overwriting all 123
                // entries before its request.
                int[] datas = new int[123];
                int lessLen = intValue.Length % 123;
                int forCount = lessLen == 0 ? intValue.Length / 123 : intValue.Length / 123 + 1;
                for (int i = 0; i < forCount; i++)
                {
                    if (lessLen > 0 && i == forCount - 1)
                    {
                        int[] values = new int[lessLen];
                        Array.Copy(intValue, i * 123, values, 0, lessLen);
                        // The short last chunk gets its own array of exactly lessLen, so no
                        // leftover values from the reused buffer are sent.
                        modbusClient.WriteMultipleRegisters(node.NumericIdentifier + i * 123, values);
                    }
                    else
                    {
                        Array.Copy(intValue, i * 123, datas, 0, 123);
                        // Chunk i is written at NumericIdentifier + 123i, keeping registers at the
                        // same addresses as one large write would.
                        modbusClient.WriteMultipleRegisters(node.NumericIdentifier + i * 123, datas);
                    }
                }
            }
            else
                modbusClient.WriteMultipleRegisters(node.NumericIdentifier, intValue);
        }
        /// <summary>
        /// Modbus读取数据超过123长度分批读取
        /// </summary>
        /// <param name="startingAddress"></param>
        /// <param name="quantity"></param>
        private int[] ModbusRead_internal(int startingAddress, int quantity)
        {
            // Reads holding registers only. For example, quantity 250 gives lessLen 4 and forCount
            // 3: reads of 123 at the start, 123 at start + 123 and 4 at start + 246, each copied
            // into the result at the same offset.
            if (quantity > 123)
            {
                // The result array is sized to the full quantity up front, and each chunk fills
                // its own slice at offset 123i.
                int[] intValue = new int[quantity];
                int lessLen = quantity % 123;
                int forCount = lessLen == 0 ? quantity / 123 : quantity / 123 + 1;
                for (int i = 0; i < forCount; i++)
                {
                    if (lessLen > 0 && i == forCount - 1)
                    {
                        int[] values = modbusClient.ReadHoldingRegisters(startingAddress + i * 123, lessLen);
                        // Only lessLen values are copied for the short last chunk, which ends
                        // exactly at quantity.
                        Array.Copy(values, 0, intValue, i * 123, lessLen);
                    }
                    else
                    {
                        int[] values = modbusClient.ReadHoldingRegisters(startingAddress + i * 123, 123);
                        Array.Copy(values, 0, intValue, i * 123, 123);
                    }
                }
                return intValue;
            }
            else
                return modbusClient.ReadHoldingRegisters(startingAddress, quantity);
        }
    }
}
