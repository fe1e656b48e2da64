/*
 * Plain holder with no change notification; both properties are null until set.
 */
using ProfinetTools.Interfaces.Models;
using SharpPcap.WinPcap;

namespace 边缘网关lite版配置工具.VM
{
    /// <summary>
    /// 扫描到的PROFINET设备及扫描它所用的网卡
    /// </summary>
    public class VMDevice
    {
        public Device device { get; set; }
        public WinPcapDevice adapter { get; set; }
    }
}
