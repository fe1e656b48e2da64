// Stand-in for the ProfinetTools logic, which no registry serves: the PROFINET DCP frames that
// DeviceService and SettingsService exchange over SharpPcap.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using SharpPcap;

namespace ProfinetTools.Logic.Services
{
    internal static class Dcp
    {
        private const int etherType = 0x8892;
        private static readonly Random random = new Random();

        public static uint newXid()
        {
            lock (random) return (uint)random.Next();
        }

        /// <summary>
        /// A request: Ethernet header, FrameID, ServiceID, ServiceType 0, Xid, ResponseDelay,
        /// DCPDataLength and the blocks, padded with zeros to 60 bytes.
        /// </summary>
        public static byte[] request(PhysicalAddress destination, PhysicalAddress source, int frameId, byte serviceId, uint xid, int delay, byte[] blocks)
        {
            var frame = new byte[Math.Max(60, 26 + blocks.Length)];
            destination.GetAddressBytes().CopyTo(frame, 0);
            source.GetAddressBytes().CopyTo(frame, 6);
            put16(frame, 12, etherType);
            put16(frame, 14, frameId);
            frame[16] = serviceId;
            put16(frame, 18, (int)(xid >> 16));
            put16(frame, 20, (int)(xid & 0xFFFF));
            put16(frame, 22, delay);
            put16(frame, 24, blocks.Length);
            blocks.CopyTo(frame, 26);
            return frame;
        }

        /// <summary>
        /// Opens the adapter, sends the request and hands each response to it (responseFrameId,
        /// the request's ServiceID and Xid) to onAnswer, with the offset of its FrameID, until the
        /// time is up or onAnswer returns true. The adapter is closed afterwards.
        /// </summary>
        public static void exchange(ICaptureDevice adapter, byte[] request, int responseFrameId, TimeSpan time, Func<byte[], int, bool> onAnswer)
        {
            adapter.Open(DeviceModes.None, 50);
            try
            {
                adapter.Filter = "ether proto 0x8892 or (vlan and ether proto 0x8892)";
                ((IInjectionDevice)adapter).SendPacket(request, request.Length);
                var watch = Stopwatch.StartNew();
                while (watch.Elapsed < time)
                {
                    if (adapter.GetNextPacket(out PacketCapture packet) != GetPacketStatus.PacketRead)
                        continue;
                    byte[] data = packet.Data.ToArray();
                    int offset = get16(data, 12) == 0x8100 ? 18 : 14;
                    if (data.Length < offset + 12 || get16(data, offset - 2) != etherType)
                        continue;
                    bool answers = get16(data, offset) == responseFrameId
                        && data[offset + 2] == request[16] && (data[offset + 3] & 0x01) != 0
                        && data.Skip(offset + 4).Take(4).SequenceEqual(request.Skip(18).Take(4));
                    if (answers && onAnswer(data, offset))
                        return;
                }
            }
            finally
            {
                adapter.Close();
            }
        }

        /// <summary>
        /// The blocks of a frame whose FrameID stands at offset: Option, Suboption and the block's
        /// data, the pad byte after an odd length skipped.
        /// </summary>
        public static IEnumerable<(int option, int suboption, byte[] value)> blocks(byte[] frame, int offset)
        {
            int end = Math.Min(frame.Length, offset + 12 + get16(frame, offset + 10));
            for (int i = offset + 12; i + 4 <= end;)
            {
                int length = get16(frame, i + 2);
                if (i + 4 + length > end)
                    yield break;
                yield return (frame[i], frame[i + 1], frame.Skip(i + 4).Take(length).ToArray());
                i += 4 + length + (length & 1);
            }
        }

        public static int get16(byte[] data, int index)
        {
            return data[index] << 8 | data[index + 1];
        }

        private static void put16(byte[] data, int index, int value)
        {
            data[index] = (byte)(value >> 8);
            data[index + 1] = (byte)value;
        }
    }
}
