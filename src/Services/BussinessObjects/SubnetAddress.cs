using System.Net;

namespace Obritix.MAXState.Services.BussinessObjects
{
    /// <summary>
    /// One address space of a subnet: network address and mask.
    /// </summary>
    public class SubnetAddress
    {
        private IPAddress _ip;
        private IPAddress _mask;

        public IPAddress IP { get { return _ip; } }
        public IPAddress Mask { get { return _mask; } }

        public SubnetAddress(IPAddress ip, IPAddress mask)
        {
            _ip = ip;
            _mask = mask;
        }
    }
}
