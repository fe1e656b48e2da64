/*
 * Serial device whose replies are always treated as eight bytes, with the data value read low byte
 * first.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace 边缘网关lite版配置工具
{
    /// <summary>
    /// 串口设备，9600 8N1。应答：FC 功能码 地址低 地址高 数据低 数据高 CRC低 CRC高
    /// </summary>
    public class Relay : DeviceBase
    {
        private SerialPort port;

        /// <summary>
        /// source为串口列表中的一项，如"USB-SERIAL CH340 (COM3)"，打开其中的COMn
        /// </summary>
        protected override Stream open(string source)
        {
            // Takes the first COMn in the source text; a source without one gives an empty port
            // name that fails to open, and init then closes.
            port = new SerialPort(Regex.Match(source, @"COM\d+").Value, 9600, Parity.None, 8, StopBits.One);
            port.Open();
            return port.BaseStream;
        }

        public override void close()
        {
            port?.Close();
            base.close();
        }

        protected override int frameLength(List<byte> frame)
        {
            return 8;
        }

        protected override VFDNAnswer parse(byte[] frame)
        {
            // Example: bytes 34 12 at positions 4 and 5 give 0x1234.
            return new VFDNAnswer() { data = frame[4] | frame[5] << 8 };
        }
    }
}
