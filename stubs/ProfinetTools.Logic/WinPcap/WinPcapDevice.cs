// Stand-in: SharpPcap 6 has no WinPcap namespace any more. The app casts each adapter to this type,
// so it is a plain live capture device under the old name, nothing more.
using SharpPcap.LibPcap;

namespace SharpPcap.WinPcap
{
    public class WinPcapDevice : LibPcapLiveDevice
    {
        public WinPcapDevice(PcapInterface pcapInterface) : base(pcapInterface)
        {
        }
    }
}
