// Stand-in for the ProfinetTools logic, which no registry serves: written from the app's calls.
// Finds the PROFINET stations on one adapter with DCP Identify All.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using ProfinetTools.Interfaces.Models;
using SharpPcap;

namespace ProfinetTools.Logic.Services
{
    public class DeviceService
    {
        private static readonly string[] roleNames = { "IO-Device", "IO-Controller", "IO-Multidevice", "PN-Supervisor" };

        /// <summary>
        /// Sends Identify All on the adapter and returns one Device for each station that answers
        /// within the time.
        /// </summary>
        public Task<List<Device>> GetDevices(ICaptureDevice adapter, TimeSpan timeout)
        {
            return Task.Run(() =>
            {
                var devices = new List<Device>();
                byte[] identifyAll = { 0xFF, 0xFF, 0x00, 0x00 };
                var request = Dcp.request(PhysicalAddress.Parse("01-0E-CF-00-00-00"), adapter.MacAddress, 0xFEFE, 5, Dcp.newXid(), 1, identifyAll);
                Dcp.exchange(adapter, request, 0xFEFF, timeout, (frame, offset) =>
                {
                    string mac = BitConverter.ToString(frame, 6, 6);
                    if (devices.Any(a => a.MAC == mac))
                        return false;
                    var device = new Device() { MAC = mac };
                    // In an Identify response each block's data begins with the 2-byte BlockInfo
                    foreach (var block in Dcp.blocks(frame, offset))
                    {
                        byte[] value = block.value;
                        if (block.option == 1 && block.suboption == 2 && value.Length >= 14)
                        {
                            device.IP = new IPAddress(value.Skip(2).Take(4).ToArray()).ToString();
                            device.SubnetMask = new IPAddress(value.Skip(6).Take(4).ToArray()).ToString();
                            device.Gateway = new IPAddress(value.Skip(10).Take(4).ToArray()).ToString();
                        }
                        else if (block.option == 2 && block.suboption == 2 && value.Length >= 2)
                            device.Name = Encoding.ASCII.GetString(value, 2, value.Length - 2);
                        else if (block.option == 2 && block.suboption == 3 && value.Length >= 6)
                            device.Type = Dcp.get16(value, 4).ToString("X4");
                        else if (block.option == 2 && block.suboption == 4 && value.Length >= 3)
                            device.Role = string.Join(", ", roleNames.Where((name, bit) => (value[2] & 1 << bit) != 0));
                    }
                    devices.Add(device);
                    return false;
                });
                return devices;
            });
        }
    }
}
