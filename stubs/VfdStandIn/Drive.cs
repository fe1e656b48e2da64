// Stand-in for the drive: the VFD is a device and is not rebuilt. It plays the drive on TCP so that
// the app's TCP jobs (connect, polling, read, write) have a peer without hardware: a table of 16-bit
// registers answered with Modbus RTU frames (CRC included) over the socket.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace VfdStandIn
{
    public class Drive
    {
        private readonly Dictionary<int, int> registers;
        private readonly TcpListener listener;

        public Drive(IPAddress address, int port, Dictionary<int, int> registers)
        {
            this.registers = registers;
            listener = new TcpListener(address, port);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    var _ = Task.Run(() => serve(client));
                }
            });
        }

        public void Stop()
        {
            listener.Stop();
        }

        /// <summary>
        /// Every request the app sends is eight bytes: 01 fn hi lo (count or value, 2 bytes) crc.
        /// </summary>
        private async Task serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var frame = new byte[8];
                try
                {
                    while (true)
                    {
                        for (int read = 0; read < frame.Length;)
                        {
                            int count = await stream.ReadAsync(frame, read, frame.Length - read);
                            if (count <= 0) return;
                            read += count;
                        }
                        Console.WriteLine("<- " + BitConverter.ToString(frame));
                        byte[] reply = answer(frame);
                        if (reply == null)
                        {
                            Console.WriteLine("   CRC error, no answer");
                            continue;
                        }
                        Console.WriteLine("-> " + BitConverter.ToString(reply));
                        await stream.WriteAsync(reply, 0, reply.Length);
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// 03 reads a register, 06 stores and echoes (the save offset, high byte + 0x60, lands on the
        /// same register); an address not in the table gets exception 02, another function 01.
        /// </summary>
        private byte[] answer(byte[] frame)
        {
            if (!withCrc(frame.Take(6).ToArray()).SequenceEqual(frame))
                return null;
            int fn = frame[1];
            int address = frame[2] << 8 | frame[3];
            lock (registers)
            {
                if (fn == 0x06 && !registers.ContainsKey(address))
                    address = (address - 0x6000) & 0xFFFF;
                if (fn != 0x03 && fn != 0x06)
                    return withCrc(new byte[] { frame[0], (byte)(fn | 0x80), 0x01 });
                if (!registers.ContainsKey(address))
                    return withCrc(new byte[] { frame[0], (byte)(fn | 0x80), 0x02 });
                if (fn == 0x06)
                {
                    registers[address] = frame[4] << 8 | frame[5];
                    return frame;
                }
                int value = registers[address];
                return withCrc(new byte[] { frame[0], 0x03, 0x02, (byte)(value >> 8), (byte)value });
            }
        }

        /// <summary>
        /// Modbus CRC-16 (0xFFFF, reflected 0xA001), low byte first, after the data.
        /// </summary>
        private static byte[] withCrc(byte[] data)
        {
            int crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
            }
            return data.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }
    }
}
