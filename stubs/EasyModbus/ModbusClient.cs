// Stand-in for the EasyModbus client library (not served by any registry here): a small working
// Modbus TCP/UDP/RTU client with only the members that src/SCADA/ModbusCommunicationClient.cs calls.
using System;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace EasyModbus
{
    /// <summary>
    /// Modbus master over TCP, UDP (same MBAP frame as TCP) or RTU on a serial port. Register values
    /// are exchanged as ints holding the signed 16-bit value (-32768..32767); writes accept any int
    /// and send its low 16 bits, so both signed and unsigned 16-bit values go out unchanged.
    /// Failures are told apart by message text: "timed out", "useful number of bytes",
    /// "forcibly closed", or "Modbus exception response".
    /// </summary>
    public class ModbusClient
    {
        /// <summary>Word order of multi-register values: LowHigh puts the low word in registers[0].</summary>
        public enum RegisterOrder
        {
            LowHigh = 0,
            HighLow = 1
        }

        private const int TimeoutMs = 1000;
        private const string TimeoutMessage = "Modbus response timed out";
        private const string ShortMessage = "Did not read a useful number of bytes";
        private const string ClosedMessage = "Connection forcibly closed by the remote host";

        private readonly object sync = new object();
        private readonly string ipAddress;
        private readonly int port;
        private readonly string serialPortName;
        private readonly byte[] buffer = new byte[300];
        private TcpClient tcpClient;
        private NetworkStream stream;
        private UdpClient udpClient;
        private SerialPort serialPort;
        private bool connected;
        private ushort transactionId;

        public ModbusClient(string ipAddress, int port)
        {
            this.ipAddress = ipAddress;
            this.port = port;
        }

        public ModbusClient(string serialPort)
        {
            serialPortName = serialPort;
        }

        public bool UDPFlag { get; set; }

        public byte UnitIdentifier { get; set; } = 1;

        public Parity Parity { get; set; } = Parity.Even;

        public int Baudrate { get; set; } = 9600;

        public StopBits StopBits { get; set; } = StopBits.One;

        /// <summary>
        /// True only while the link is usable. For TCP an idle connection closed by the peer is also
        /// noticed here (when no request is running), without waiting for the next read.
        /// </summary>
        public bool Connected
        {
            get
            {
                if (connected && tcpClient != null && Monitor.TryEnter(sync))
                {
                    try
                    {
                        if (connected && tcpClient != null && PeerHasClosed())
                        {
                            CloseLink();
                        }
                    }
                    finally
                    {
                        Monitor.Exit(sync);
                    }
                }
                return connected;
            }
        }

        /// <summary>Opens (or reopens) the link; throws when that fails, leaving Connected false.</summary>
        public void Connect()
        {
            lock (sync)
            {
                CloseLink();
                try
                {
                    if (serialPortName != null)
                    {
                        serialPort = new SerialPort(serialPortName, Baudrate, Parity, 8, StopBits) { ReadTimeout = TimeoutMs, WriteTimeout = TimeoutMs };
                        serialPort.Open();
                    }
                    else if (UDPFlag)
                    {
                        udpClient = new UdpClient();
                        udpClient.Client.ReceiveTimeout = TimeoutMs;
                        udpClient.Client.SendTimeout = TimeoutMs;
                        udpClient.Connect(ipAddress, port);
                    }
                    else
                    {
                        tcpClient = new TcpClient { NoDelay = true, ReceiveTimeout = TimeoutMs, SendTimeout = TimeoutMs };
                        using (var cts = new CancellationTokenSource(TimeoutMs))
                        {
                            tcpClient.ConnectAsync(ipAddress, port, cts.Token).AsTask().GetAwaiter().GetResult();
                        }
                        stream = tcpClient.GetStream();
                        stream.ReadTimeout = TimeoutMs;
                        stream.WriteTimeout = TimeoutMs;
                    }
                }
                catch (OperationCanceledException ex)
                {
                    CloseLink();
                    throw new TimeoutException($"Connection to {ipAddress}:{port} timed out", ex);
                }
                catch
                {
                    CloseLink();
                    throw;
                }
                connected = true;
            }
        }

        public void Disconnect()
        {
            lock (sync)
            {
                CloseLink();
            }
        }

        public bool[] ReadCoils(int startingAddress, int quantity)
        {
            byte[] response = Read(0x01, startingAddress, quantity, 2000);
            var values = new bool[quantity];
            for (int i = 0; i < quantity; i++)
            {
                values[i] = (response[2 + i / 8] & (1 << (i % 8))) != 0;
            }
            return values;
        }

        public int[] ReadHoldingRegisters(int startingAddress, int quantity)
        {
            return ToRegisters(Read(0x03, startingAddress, quantity, 125), quantity);
        }

        public int[] ReadInputRegisters(int startingAddress, int quantity)
        {
            return ToRegisters(Read(0x04, startingAddress, quantity, 125), quantity);
        }

        public void WriteSingleCoil(int address, bool value)
        {
            CheckRange(address, 1, 1);
            Write(new byte[] { 0x05, (byte)(address >> 8), (byte)address, (byte)(value ? 0xFF : 0x00), 0x00 });
        }

        public void WriteMultipleCoils(int startingAddress, bool[] values)
        {
            ArgumentNullException.ThrowIfNull(values);
            CheckRange(startingAddress, values.Length, 1968);
            int byteCount = (values.Length + 7) / 8;
            byte[] pdu = Header(0x0F, startingAddress, values.Length, 6 + byteCount);
            pdu[5] = (byte)byteCount;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i])
                {
                    pdu[6 + i / 8] |= (byte)(1 << (i % 8));
                }
            }
            Write(pdu);
        }

        public void WriteSingleRegister(int address, int value)
        {
            CheckRange(address, 1, 1);
            Write(new byte[] { 0x06, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value });
        }

        public void WriteMultipleRegisters(int startingAddress, int[] values)
        {
            ArgumentNullException.ThrowIfNull(values);
            CheckRange(startingAddress, values.Length, 123);
            byte[] pdu = Header(0x10, startingAddress, values.Length, 6 + 2 * values.Length);
            pdu[5] = (byte)(2 * values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                pdu[6 + 2 * i] = (byte)(values[i] >> 8);
                pdu[7 + 2 * i] = (byte)values[i];
            }
            Write(pdu);
        }

        public static float ConvertRegistersToFloat(int[] registers, RegisterOrder registerOrder)
        {
            return BitConverter.Int32BitsToSingle((int)Join(registers, 2, registerOrder));
        }

        public static int ConvertRegistersToInt(int[] registers, RegisterOrder registerOrder)
        {
            return (int)Join(registers, 2, registerOrder);
        }

        public static double ConvertRegistersToDouble(int[] registers, RegisterOrder registerOrder)
        {
            return BitConverter.Int64BitsToDouble(Join(registers, 4, registerOrder));
        }

        public static long ConvertRegistersToLong(int[] registers, RegisterOrder registerOrder)
        {
            return Join(registers, 4, registerOrder);
        }

        /// <summary>
        /// Decodes stringLength characters starting at register index offset, two per register, the
        /// first character of each pair in the high byte (the byte sent first on the wire).
        /// </summary>
        public static string ConvertRegistersToString(int[] registers, int offset, int stringLength)
        {
            ArgumentNullException.ThrowIfNull(registers);
            if (offset < 0 || stringLength < 0 || offset + (stringLength + 1) / 2 > registers.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(stringLength), "The string runs past the end of the registers");
            }
            var chars = new char[stringLength];
            for (int i = 0; i < stringLength; i++)
            {
                int word = registers[offset + i / 2];
                chars[i] = (char)((i % 2 == 0 ? word >> 8 : word) & 0xFF);
            }
            return new string(chars);
        }

        public static int[] ConvertFloatToRegisters(float floatValue, RegisterOrder registerOrder)
        {
            return Split(BitConverter.SingleToInt32Bits(floatValue), 2, registerOrder);
        }

        public static int[] ConvertIntToRegisters(int intValue, RegisterOrder registerOrder)
        {
            return Split(intValue, 2, registerOrder);
        }

        public static int[] ConvertDoubleToRegisters(double doubleValue, RegisterOrder registerOrder)
        {
            return Split(BitConverter.DoubleToInt64Bits(doubleValue), 4, registerOrder);
        }

        public static int[] ConvertLongToRegisters(long longValue, RegisterOrder registerOrder)
        {
            return Split(longValue, 4, registerOrder);
        }

        /// <summary>
        /// Packs two characters per register (first in the high byte); an odd length leaves a zero
        /// low byte in the last register. Characters above 0xFF become '?'.
        /// </summary>
        public static int[] ConvertStringToRegisters(string stringToConvert)
        {
            string text = stringToConvert ?? string.Empty;
            var registers = new int[(text.Length + 1) / 2];
            for (int i = 0; i < text.Length; i++)
            {
                int b = text[i] <= 0xFF ? text[i] : '?';
                registers[i / 2] |= i % 2 == 0 ? b << 8 : b;
            }
            for (int i = 0; i < registers.Length; i++)
            {
                registers[i] = (short)registers[i];
            }
            return registers;
        }

        private static long Join(int[] registers, int count, RegisterOrder registerOrder)
        {
            if (registers == null || registers.Length < count)
            {
                throw new ArgumentException($"{count} registers are needed", nameof(registers));
            }
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                // Most significant word first.
                int index = registerOrder == RegisterOrder.HighLow ? i : count - 1 - i;
                value = (value << 16) | (uint)(registers[index] & 0xFFFF);
            }
            return value;
        }

        private static int[] Split(long value, int count, RegisterOrder registerOrder)
        {
            var registers = new int[count];
            for (int i = 0; i < count; i++)
            {
                // Word i counts from the least significant one.
                registers[registerOrder == RegisterOrder.HighLow ? count - 1 - i : i] = (short)(value >> (16 * i));
            }
            return registers;
        }

        private static void CheckRange(int startingAddress, int quantity, int maxQuantity)
        {
            if (quantity < 1 || quantity > maxQuantity)
            {
                throw new ArgumentOutOfRangeException(nameof(quantity), quantity, $"Quantity must be 1 to {maxQuantity}");
            }
            if (startingAddress < 0 || startingAddress + quantity > 65536)
            {
                throw new ArgumentOutOfRangeException(nameof(startingAddress), startingAddress, "Address out of the Modbus range");
            }
        }

        private static byte[] Header(byte function, int startingAddress, int quantity, int length)
        {
            var pdu = new byte[length];
            pdu[0] = function;
            pdu[1] = (byte)(startingAddress >> 8);
            pdu[2] = (byte)startingAddress;
            pdu[3] = (byte)(quantity >> 8);
            pdu[4] = (byte)quantity;
            return pdu;
        }

        private static int[] ToRegisters(byte[] response, int quantity)
        {
            var values = new int[quantity];
            for (int i = 0; i < quantity; i++)
            {
                values[i] = (short)((response[2 + 2 * i] << 8) | response[3 + 2 * i]);
            }
            return values;
        }

        private static Exception ShortAnswer()
        {
            return new InvalidDataException(ShortMessage);
        }

        private byte[] Read(byte function, int startingAddress, int quantity, int maxQuantity)
        {
            CheckRange(startingAddress, quantity, maxQuantity);
            byte[] response = Request(Header(function, startingAddress, quantity, 5));
            int byteCount = function == 0x01 ? (quantity + 7) / 8 : 2 * quantity;
            if (response.Length != 2 + byteCount || response[1] != byteCount)
            {
                throw ShortAnswer();
            }
            return response;
        }

        private void Write(byte[] pdu)
        {
            // Every write answer echoes the first five bytes of the request.
            byte[] response = Request(pdu);
            if (response.Length != 5 || !response.AsSpan().SequenceEqual(pdu.AsSpan(0, 5)))
            {
                throw ShortAnswer();
            }
        }

        /// <summary>Sends one PDU and returns the answer PDU (function code first).</summary>
        private byte[] Request(byte[] pdu)
        {
            byte[] response;
            lock (sync)
            {
                if (!connected)
                {
                    // A read or write made before Connect throws InvalidOperationException in this
                    // stub, whereas EasyModbus throws its own ConnectionException.
                    throw new InvalidOperationException("Modbus client is not connected");
                }
                try
                {
                    response = serialPort != null ? TransactRtu(pdu) : TransactIp(pdu);
                }
                catch (Exception ex) when (IsConnectionLost(ex))
                {
                    CloseLink();
                    if (ex.Message == ClosedMessage)
                    {
                        throw;
                    }
                    throw new IOException(ClosedMessage, ex);
                }
                catch (Exception ex) when (IsTimeout(ex) && ex.Message != TimeoutMessage)
                {
                    throw new TimeoutException(TimeoutMessage, ex);
                }
            }
            if (response.Length >= 2 && response[0] == (pdu[0] | 0x80))
            {
                // In this stub, an exception answer from the device becomes an
                // InvalidOperationException with the code in its message, whereas EasyModbus
                // throws its own exception types, chosen by that code.
                throw new InvalidOperationException($"Modbus exception response: function 0x{pdu[0]:X2}, code {response[1]}");
            }
            if (response.Length < 2 || response[0] != pdu[0])
            {
                throw ShortAnswer();
            }
            return response;
        }

        private byte[] TransactIp(byte[] pdu)
        {
            ushort id = unchecked(++transactionId);
            var frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(id >> 8);
            frame[1] = (byte)id;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = UnitIdentifier;
            pdu.CopyTo(frame, 7);
            // A few stale answers (to requests that timed out earlier) are skipped.
            for (int attempt = 0; attempt < 8; attempt++)
            {
                int length;
                if (udpClient != null)
                {
                    if (attempt == 0)
                    {
                        var any = new IPEndPoint(IPAddress.Any, 0);
                        while (udpClient.Available > 0)
                        {
                            udpClient.Receive(ref any);
                        }
                        udpClient.Send(frame, frame.Length);
                    }
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] datagram = udpClient.Receive(ref remote);
                    length = Math.Min(datagram.Length, buffer.Length);
                    Array.Copy(datagram, buffer, length);
                    if (length < 8 || (buffer[4] << 8 | buffer[5]) != length - 6)
                    {
                        throw ShortAnswer();
                    }
                }
                else
                {
                    if (attempt == 0)
                    {
                        while (tcpClient.Available > 0)
                        {
                            stream.ReadExactly(buffer, 0, Math.Min(tcpClient.Available, buffer.Length));
                        }
                        stream.Write(frame, 0, frame.Length);
                    }
                    ReadExactly(buffer, 0, 7);
                    length = 6 + (buffer[4] << 8 | buffer[5]);
                    if (length < 8 || length > 260)
                    {
                        throw ShortAnswer();
                    }
                    ReadExactly(buffer, 7, length - 7);
                }
                if (buffer[2] != 0 || buffer[3] != 0 || buffer[6] != UnitIdentifier)
                {
                    throw ShortAnswer();
                }
                if (buffer[0] == frame[0] && buffer[1] == frame[1])
                {
                    return buffer.AsSpan(7, length - 7).ToArray();
                }
            }
            throw ShortAnswer();
        }

        private byte[] TransactRtu(byte[] pdu)
        {
            var frame = new byte[pdu.Length + 3];
            frame[0] = UnitIdentifier;
            pdu.CopyTo(frame, 1);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[^2] = (byte)crc;
            frame[^1] = (byte)(crc >> 8);
            serialPort.DiscardInBuffer();
            serialPort.Write(frame, 0, frame.Length);

            // Unit id and function code tell how long the rest of the frame is.
            ReadExactly(buffer, 0, 2);
            int received = 2;
            int length = 8;
            if ((buffer[1] & 0x80) != 0)
            {
                length = 5;
            }
            else if (buffer[1] <= 0x04)
            {
                ReadExactly(buffer, 2, 1);
                received = 3;
                length = 5 + buffer[2];
            }
            ReadExactly(buffer, received, length - received);
            crc = Crc16(buffer, length - 2);
            if (buffer[0] != UnitIdentifier || buffer[length - 2] != (byte)crc || buffer[length - 1] != (byte)(crc >> 8))
            {
                throw ShortAnswer();
            }
            return buffer.AsSpan(1, length - 3).ToArray();
        }

        /// <summary>
        /// Reads exactly count bytes of the current answer. A time-out before any byte of it counts as
        /// no answer; a time-out after some bytes counts as a short answer.
        /// </summary>
        private void ReadExactly(byte[] target, int offset, int count)
        {
            while (count > 0)
            {
                int read;
                try
                {
                    read = stream != null ? stream.Read(target, offset, count) : serialPort.Read(target, offset, count);
                }
                catch (Exception ex) when (IsTimeout(ex))
                {
                    if (offset > 0)
                    {
                        throw ShortAnswer();
                    }
                    throw new TimeoutException(TimeoutMessage, ex);
                }
                if (read <= 0)
                {
                    throw new IOException(ClosedMessage);
                }
                offset += read;
                count -= read;
            }
        }

        private bool IsConnectionLost(Exception ex)
        {
            if (ex is IOException && ex.Message == ClosedMessage)
            {
                return true;
            }
            // On a serial line any I/O failure (e.g. the adapter was unplugged) means the port is gone.
            if (ex is ObjectDisposedException || (serialPort != null && (ex is IOException || ex is InvalidOperationException) && !IsTimeout(ex)))
            {
                return true;
            }
            var socketException = ex as SocketException ?? ex.InnerException as SocketException;
            switch (socketException?.SocketErrorCode)
            {
                case SocketError.ConnectionReset:
                case SocketError.ConnectionAborted:
                case SocketError.ConnectionRefused:
                case SocketError.Shutdown:
                case SocketError.NotConnected:
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsTimeout(Exception ex)
        {
            var socketException = ex as SocketException ?? ex.InnerException as SocketException;
            return ex is TimeoutException || socketException?.SocketErrorCode == SocketError.TimedOut;
        }

        private bool PeerHasClosed()
        {
            try
            {
                Socket socket = tcpClient.Client;
                return socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0;
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                return true;
            }
        }

        private void CloseLink()
        {
            connected = false;
            stream?.Dispose();
            tcpClient?.Dispose();
            udpClient?.Dispose();
            serialPort?.Dispose();
            stream = null;
            tcpClient = null;
            udpClient = null;
            serialPort = null;
        }

        private static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
