using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using VfdStandIn;
using Xunit;
using 边缘网关lite版配置工具;
using 边缘网关lite版配置工具.FUNC;

namespace LiteTests
{
    /// <summary>
    /// 变频器替身在127.0.0.1:502上，持有U1-00（0x7000）和P0-04（0x0004）
    /// </summary>
    public class DriveFixture : IDisposable
    {
        /// <summary>
        /// Every test in the class sees these registers, so a value written to 0x0004 stays for
        /// later tests.
        /// </summary>
        private readonly Drive drive = new Drive(IPAddress.Loopback, 502, new Dictionary<int, int>() { [0x7000] = 5, [0x0004] = 20 });

        public DriveFixture()
        {
            drive.Start();
        }

        public void Dispose()
        {
            drive.Stop();
        }
    }

    /// <summary>
    /// TcpDevice按MainWindow的用法：init、Write、DeviceAnswer、StatueChange
    /// </summary>
    public class TcpDeviceTests : IClassFixture<DriveFixture>, IDisposable
    {
        private readonly TcpDevice device = new TcpDevice();

        public TcpDeviceTests(DriveFixture drive)
        {
            device.init("127.0.0.1");
        }

        public void Dispose()
        {
            device.close();
        }

        // 与getCMD的TCP帧相同：01 功能码 地址高 地址低 数值高 数值低，再加CRC
        private static byte[] getCMD(int function, int address, int value)
        {
            // Six bytes plus the CRC make the eight-byte frame Drive.serve reads; in a read, value
            // sits where the count goes.
            return Func.countCRC_16(new byte[] { 0x01, (byte)function, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value });
        }

        [Fact]
        public void InitOnTheDriveOpens()
        {
            Assert.True(device.IsOpen);
            Assert.Equal("127.0.0.1", device.devSource);
        }

        [Fact]
        public async Task ReadGivesTheRegisterAndRaisesMessageEvent()
        {
            byte[] message = null;
            device.MessageEvent += (self, data) => message = data;

            // Register 0x7000 holds 5, so the reply is 01 03 02 00 05 plus CRC, the bytes
            // MessageEvent should carry.
            Assert.True(await device.Write(getCMD(0x03, 0x7000, 1), 500));

            Assert.Equal(5, device.DeviceAnswer.data);
            Assert.Equal(Func.countCRC_16(new byte[] { 0x01, 0x03, 0x02, 0x00, 0x05 }), message);
        }

        [Fact]
        public async Task WriteThenReadGivesTheWrittenValue()
        {
            // The drive echoes a 06 request unchanged, so the answer carries 300; the read after
            // it shows the value was stored.
            Assert.True(await device.Write(getCMD(0x06, 0x0004, 300), 500));
            Assert.Equal(300, device.DeviceAnswer.data);

            Assert.True(await device.Write(getCMD(0x03, 0x0004, 1), 500));
            Assert.Equal(300, device.DeviceAnswer.data);
        }

        [Fact]
        public async Task WriteToAnAddressTheDriveLacksRaisesReadWriteError()
        {
            string info = null;
            device.StatueChange += (statue, message, alert) => info = statue;

            // Neither 0x1234 nor 0x1234 minus 0x6000 (0xB234) is in the table, so the drive
            // answers exception 02; a reply came, so Write is true.
            Assert.True(await device.Write(getCMD(0x06, 0x1234, 1), 500));

            Assert.Null(device.DeviceAnswer);
            Assert.Contains("读写错误", info);
        }

        [Fact]
        public async Task UnansweredFrameGivesFalseWithinTheTimeout()
        {
            byte[] badCrc = getCMD(0x03, 0x7000, 1);
            // A wrong CRC makes the drive send nothing, so only the 300 ms limit ends Write.
            badCrc[7] ^= 0xFF;
            var watch = Stopwatch.StartNew();

            Assert.False(await device.Write(badCrc, 300));

            Assert.InRange(watch.ElapsedMilliseconds, 250, 2000);
        }

        [Fact]
        public void InitWhereNothingListensStaysClosed()
        {
            var other = new TcpDevice();

            other.init("127.0.0.2");

            Assert.False(other.IsOpen);
        }
    }
}
