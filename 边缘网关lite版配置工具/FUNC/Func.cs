/*
 * Holds stateless helpers for the device code: listing serial port names through WMI, parsing hex
 * text into bytes, and framing commands with a Modbus CRC, which DeviceBase.Write also recomputes
 * to check replies. None of them keeps anything between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text.RegularExpressions;

namespace 边缘网关lite版配置工具.FUNC
{
    public static class Func
    {
        /// <summary>
        /// 查询WMI硬件信息，返回propKey属性中含"(COM"的值（串口名称）；任何失败返回空数组
        /// </summary>
        public static string[] MulGetHardwareInfo(HardwareEnum hardType, string propKey)
        {
            try
            {
                var list = new List<string>();
                // The enum value's name becomes the WMI class in the query.
                using (var searcher = new ManagementObjectSearcher("select * from " + hardType))
                {
                    foreach (var hardInfo in searcher.Get())
                    {
                        // Entries whose property is null or lacks "(COM" are skipped; an unknown
                        // property name throws, and the method then returns the empty array.
                        string value = hardInfo.Properties[propKey].Value?.ToString();
                        if (value != null && value.Contains("(COM"))
                        {
                            list.Add(value);
                        }
                    }
                }
                return list.ToArray();
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// 十六进制字符串（可含空格）转字节数组，不是十六进制时返回null
        /// </summary>
        public static byte[] StringToHex(string hexString)
        {
            string hex = (hexString ?? "").Replace(" ", "");
            // Requires at least one whole byte pair, so empty, null and odd-length input all
            // return null.
            if (!Regex.IsMatch(hex, "^([0-9A-Fa-f]{2})+$"))
            {
                return null;
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Example: "00 09" becomes "0009", giving 0x00 and 0x09.
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// 计算Modbus CRC-16（初值0xFFFF，多项式0xA001），返回原数据加上CRC低字节、高字节
        /// </summary>
        public static byte[] countCRC_16(byte[] data)
        {
            int crc = (int)InitialCrcValue.NonZero1;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            // The input array is left unchanged; the result is two bytes longer.
            return data.Concat(new byte[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        /// <summary>
        /// 检查嵌入资源是否存在，asm为null时查当前程序集
        /// </summary>
        public static bool IsEmbeddedResourceExists(string resourceName, Assembly asm)
        {
            // The name must match exactly, including the namespace prefix and the extension.
            return (asm ?? Assembly.GetExecutingAssembly()).GetManifestResourceNames().Contains(resourceName);
        }
    }
}
