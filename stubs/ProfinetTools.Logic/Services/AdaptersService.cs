// Stand-in for the ProfinetTools logic, which no registry serves: written from the app's calls.
// Lists the capture interfaces over SharpPcap.
using System.Collections.Generic;
using System.Linq;
using SharpPcap;
using SharpPcap.LibPcap;
using SharpPcap.WinPcap;

namespace ProfinetTools.Logic.Services
{
    public class AdaptersService
    {
        /// <summary>
        /// Every capture interface as a WinPcapDevice. Throws when no capture library is installed.
        /// </summary>
        public List<ICaptureDevice> GetAdapters()
        {
            return LibPcapLiveDeviceList.New()
                .Select(a => (ICaptureDevice)new WinPcapDevice(a.Interface))
                .ToList();
        }
    }
}
