/*
 * TCP device that connects on port 502 and sizes each reply from its header, so reads stop at the
 * right length for exception, read and write replies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace 边缘网关lite版配置工具
{
    /// <summary>
    /// TCP设备：端口502，帧为带CRC的Modbus RTU
    /// </summary>
    public class TcpDevice : DeviceBase
    {
        private TcpClient client;

        protected override Stream open(string source)
        {
            client = new TcpClient();
            // Wait returns false after three seconds, and the thrown TimeoutException reaches
            // init's catch, as does a connect that fails outright.
            if (!client.ConnectAsync(source, 502).Wait(3000))
                throw new TimeoutException();
            return client.GetStream();
        }

        public override void close()
        {
            client?.Close();
            base.close();
        }

        protected override int frameLength(List<byte> frame)
        {
            if (frame.Count < 2)
                return 0;
            // 异常应答：01 功能码|0x80 异常码 CRC
            if ((frame[1] & 0x80) != 0)
                return 5;
            // 读应答：01 03 字节数 数据 CRC
            if (frame[1] == 0x03)
                return frame.Count < 3 ? 0 : 5 + frame[2];
            // 写应答：原帧回显
            return 8;
        }

        protected override VFDNAnswer parse(byte[] frame)
        {
            if ((frame[1] & 0x80) != 0)
            {
                raiseStatueChange("读写错误，异常码" + frame[2].ToString("X2"), BitConverter.ToString(frame), true);
                return null;
            }
            // Read replies carry data from byte 3 and write echoes carry it from byte 4, high byte
            // first, so bytes 12 34 give 0x1234.
            int index = frame[1] == 0x03 ? 3 : 4;
            return new VFDNAnswer() { data = frame[index] << 8 | frame[index + 1] };
        }
    }
}
