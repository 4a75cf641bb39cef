/*
 * Holds a UDP client together with an endpoint so the pair can be passed around as one object.
 */
using System.Net;
using System.Net.Sockets;

namespace DataRequestService.Monitor.Data
{
    public class UdpState
    {
        public IPEndPoint EndPoint
        {
            get; set;
        }

        public UdpClient Client
        {
            get; set;
        }
    }
}
