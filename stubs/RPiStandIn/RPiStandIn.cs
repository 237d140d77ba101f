// Stand-in for an RPi relay controller (a device, not rebuilt here).
// It sends one EZRPiBeacon to the console at start, then answers each EZWinPacket request with an
// EZRPiInfo status packet computed from that request: the requested bits and bytes become the assigned ones.
// Usage: mono RPiStandIn.exe [address=127.0.0.2] [port=13066] [BCDValue=15] [IsTx=false] [outputs in use elsewhere, e.g. 3,4]
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace RPiStandIn
{
    public static class Program
    {
        const string Version = "0.0.1";

        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.2";
            int port = args.Length > 1 ? int.Parse(args[1]) : 13066;
            int bcdValue = args.Length > 2 ? int.Parse(args[2]) : 15;
            bool isTx = args.Length > 3 && bool.Parse(args[3]);
            string[] inUse = args.Length > 4 ? args[4].Split(',') : new string[0];
            string networkBytes = new string(Enumerable.Range(1, 16).Select(nr => inUse.Contains(nr.ToString()) ? 'x' : '*').ToArray());
            string netName = "RPi stand-in " + address;

            UdpClient client = new UdpClient();
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            client.Client.Bind(new IPEndPoint(IPAddress.Parse(address), port));

            Send(client, new XElement("EZRPiBeacon",
                new XElement("RPiNetName", netName),
                new XElement("RPiIPAddress", address),
                new XElement("RPiVersion", Version)), new IPEndPoint(IPAddress.Loopback, port));

            while (true)
            {
                IPEndPoint sender = null;
                string text = Encoding.ASCII.GetString(client.Receive(ref sender));
                Console.WriteLine("Received from " + sender + ":\n" + text);

                // The console's packets begin with a declaration that no XML parser accepts
                int start = text.IndexOf("<EZWinPacket>");
                if (start < 0) continue;
                XElement request = XElement.Parse(text.Substring(start));
                string bytes = (string)request.Element("RequestedBytes");
                string bits = (string)request.Element("RequestedBits");

                Send(client, new XElement("EZRPiInfo",
                    new XElement("RPiNetName", netName),
                    new XElement("RPiNr", (string)request.Element("RPiNr")),
                    new XElement("RadioNr", (string)request.Element("RadioNr")),
                    new XElement("RPiVersion", Version),
                    new XElement("PacketType", (string)request.Element("PacketType")),
                    new XElement("AssignedBits", bits),
                    new XElement("AssignedBytes", bytes),
                    new XElement("NetworkBytes", networkBytes),
                    new XElement("BCDValue", bcdValue),
                    new XElement("IsTx", isTx),
                    new XElement("CheckSumMD5", CheckSumMD5(bytes + bits + bcdValue + (isTx ? "1" : "0")))),
                    new IPEndPoint(sender.Address, port));
            }
        }

        static void Send(UdpClient client, XElement packet, IPEndPoint endPoint)
        {
            byte[] data = Encoding.ASCII.GetBytes(packet.ToString());
            client.Send(data, data.Length, endPoint);
            Console.WriteLine("Sent to " + endPoint + ":\n" + packet);
        }

        public static string CheckSumMD5(string text)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                return BitConverter.ToString(md5Hash.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty).ToLower();
            }
        }
    }
}
