// Stand-in for the AD Manager (inventory server) side of the port knocking: it is not the
// server, it only sends the three magic UDP packets that LinuxSecureLibs.getSecureMatrix()
// of the built ADLinuxScanner.exe makes, to a host and port (default 127.0.0.1 44000).
// Build: mcs -r:<service folder>/ADLinuxScanner.exe stubs/ADManagerKnock.cs
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ADLinuxScanner;

class ADManagerKnock
{
	static void Main(string[] args)
	{
		string host = args.Length > 0 ? args[0] : "127.0.0.1";
		int port = args.Length > 1 ? Convert.ToInt32(args[1]) : 44000;
		using(UdpClient client = new UdpClient()) {
			foreach(string packet in new LinuxSecureLibs().getSecureMatrix()) {
				byte[] data = Encoding.ASCII.GetBytes(packet);
				client.Send(data, data.Length, host, port);
				Console.WriteLine("gesendet an " + host + ":" + port + " -> " + packet);
				Thread.Sleep(500);
			}
		}
	}
}
