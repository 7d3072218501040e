using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace OpcUaGateway.Tests
{
    /// <summary>
    /// A small Modbus TCP slave on loopback standing for a device: coils and holding registers,
    /// answering function codes 1, 3, 5, 6, 15 and 16 (or, when Mute, nothing), and counting the
    /// requests it gets and the connections open to it.
    /// </summary>
    public sealed class ModbusSlave : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, and the Port property reads it back.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> connections = new List<TcpClient>();
        public readonly ushort[] Registers = new ushort[256];
        public readonly bool[] Coils = new bool[32];
        /// <summary>
        /// Requests and Open are changed with Interlocked, because several connection threads
        /// update them at once.
        /// </summary>
        public int Requests;
        public int Open;
        /// <summary>
        /// When set, requests are still read and counted, but no answer is sent.
        /// </summary>
        public bool Mute;

        public ModbusSlave()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient connection = listener.AcceptTcpClient();
                    // Open goes up on accept and down only when Serve fails or ends, so it counts
                    // connections still being served.
                    Interlocked.Increment(ref Open);
                    lock (connections)
                    {
                        connections.Add(connection);
                    }
                    new Thread(() => Serve(connection)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient connection)
        {
            try
            {
                NetworkStream stream = connection.GetStream();
                byte[] header = new byte[7];
                while (true)
                {
                    // The 7-byte header holds the transaction id, protocol id, length and unit id.
                    // The length counts the unit id plus the PDU, so the PDU is one byte shorter:
                    // a length of 6 means a 5-byte PDU.
                    stream.ReadExactly(header);
                    byte[] pdu = new byte[(header[4] << 8 | header[5]) - 1];
                    stream.ReadExactly(pdu);
                    Interlocked.Increment(ref Requests);
                    if (Mute)
                    {
                        continue;
                    }
                    byte[] answer = Answer(pdu);
                    byte[] frame = new byte[7 + answer.Length];
                    // The answer keeps the request's transaction, protocol and unit fields. Only
                    // the length is rewritten, as the answer's size plus one for the unit id.
                    Array.Copy(header, frame, 7);
                    frame[4] = (byte)((answer.Length + 1) >> 8);
                    frame[5] = (byte)(answer.Length + 1);
                    answer.CopyTo(frame, 7);
                    stream.Write(frame);
                }
            }
            catch (Exception)
            {
                // A closed or failed stream ends the loop here. Dispose closing the connection
                // lands here too.
                connection.Close();
                Interlocked.Decrement(ref Open);
            }
        }

        private byte[] Answer(byte[] pdu)
        {
            // For function codes 5 and 6, bytes 3 and 4 carry the value to write rather than a
            // count.
            int address = pdu[1] << 8 | pdu[2];
            int count = pdu[3] << 8 | pdu[4];
            // Bytes 0 to 4 are the function code, address and quantity or value. This is the
            // answer that codes 5, 6, 15 and 16 send back.
            byte[] echo = pdu[..5];
            // The lock serializes the connection threads' access to both Registers and Coils.
            lock (Registers)
            {
                switch (pdu[0])
                {
                    case 1:
                        // The coils are packed eight to a byte, coil i going to bit i % 8 of byte
                        // i / 8. For example, a count of 10 gives 2 data bytes.
                        byte[] coils = new byte[2 + (count + 7) / 8];
                        coils[0] = 1;
                        coils[1] = (byte)(coils.Length - 2);
                        for (int i = 0; i < count; i++)
                        {
                            coils[2 + i / 8] |= (byte)(Coils[address + i] ? 1 << (i % 8) : 0);
                        }
                        return coils;
                    case 3:
                        byte[] registers = new byte[2 + 2 * count];
                        registers[0] = 3;
                        registers[1] = (byte)(2 * count);
                        for (int i = 0; i < count; i++)
                        {
                            registers[2 + 2 * i] = (byte)(Registers[address + i] >> 8);
                            registers[3 + 2 * i] = (byte)Registers[address + i];
                        }
                        return registers;
                    case 5:
                        // 0xFF00 switches the coil on. Any other first value byte switches it off.
                        Coils[address] = pdu[3] == 0xFF;
                        return echo;
                    case 6:
                        Registers[address] = (ushort)count;
                        return echo;
                    case 15:
                        for (int i = 0; i < count; i++)
                        {
                            // The packed coil bits start at pdu[6], after the function code,
                            // address, quantity and byte count.
                            Coils[address + i] = (pdu[6 + i / 8] >> (i % 8) & 1) == 1;
                        }
                        return echo;
                    case 16:
                        for (int i = 0; i < count; i++)
                        {
                            // Register values arrive high byte first, two bytes each, starting at
                            // pdu[6].
                            Registers[address + i] = (ushort)(pdu[6 + 2 * i] << 8 | pdu[7 + 2 * i]);
                        }
                        return echo;
                    default:
                        // Any other function code gets an exception answer: the code with its top
                        // bit set and exception code 1.
                        return new byte[] { (byte)(pdu[0] | 0x80), 1 };
                }
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes AcceptTcpClient throw a SocketException, which ends
            // Accept. Closing each connection ends its Serve thread.
            listener.Stop();
            lock (connections)
            {
                connections.ForEach(c => c.Close());
            }
        }
    }
}
