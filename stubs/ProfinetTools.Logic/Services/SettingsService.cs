// Stand-in for the ProfinetTools logic, which no registry serves: written from the app's calls.
// Gives a station a new IP suite with DCP Set.
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ProfinetTools.Interfaces.Models;
using SharpPcap.WinPcap;

namespace ProfinetTools.Logic.Services
{
    public class SaveResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class SettingsService
    {
        private static readonly string[] blockErrors =
        {
            "", "Option not supported", "Suboption not supported or no data set", "Suboption not set",
            "Resource error", "Set not possible by local reasons", "In operation, set not possible"
        };

        /// <summary>
        /// Sends ip with the settings' SubnetMask and Gateway to the station at mac, stored
        /// permanently, and waits for its Set response.
        /// </summary>
        public Task<SaveResult> SendSettings(WinPcapDevice adapter, string mac, Device settings, string ip)
        {
            if (!IPAddress.TryParse(ip ?? "", out var address) || !IPAddress.TryParse(settings?.SubnetMask ?? "", out var mask)
                || !IPAddress.TryParse(settings.Gateway ?? "", out var gateway) || address.GetAddressBytes().Length != 4)
                return Task.FromResult(new SaveResult() { Success = false, ErrorMessage = $"Invalid IP address '{ip}'" });
            return Task.Run(() =>
            {
                // Option 1 Suboption 2, BlockQualifier 1 (permanent), IP, mask, gateway
                byte[] ipSuite = new byte[] { 0x01, 0x02, 0x00, 0x0E, 0x00, 0x01 }
                    .Concat(address.GetAddressBytes()).Concat(mask.GetAddressBytes()).Concat(gateway.GetAddressBytes()).ToArray();
                var request = Dcp.request(PhysicalAddress.Parse(mac), adapter.MacAddress, 0xFEFD, 4, Dcp.newXid(), 0, ipSuite);
                var result = new SaveResult() { Success = false, ErrorMessage = "No response from " + mac };
                Dcp.exchange(adapter, request, 0xFEFD, System.TimeSpan.FromSeconds(3), (frame, offset) =>
                {
                    if ((frame[offset + 3] & 0x04) != 0)
                    {
                        result.ErrorMessage = "Set not supported by " + mac;
                        return true;
                    }
                    // Control block (Option 5 Suboption 4): the answered Option, Suboption and BlockError
                    var response = Dcp.blocks(frame, offset).FirstOrDefault(a => a.option == 5 && a.suboption == 4 && a.value.Length >= 3);
                    if (response.value == null)
                        return false;
                    int error = response.value[2];
                    result.Success = error == 0;
                    result.ErrorMessage = error < blockErrors.Length ? blockErrors[error] : "BlockError " + error;
                    return true;
                });
                return result;
            });
        }
    }
}
