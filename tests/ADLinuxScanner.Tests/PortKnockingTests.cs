/*
 * Drives the port-knocking path from end to end. The secure matrix from LinuxSecureLibs supplies
 * the packets, and Send fires each one as an ASCII UDP datagram at the loopback port the sniffer
 * listens on. The sniffer's reactions are read back from the service folder's log and result file.
 * The second test checks each packet without the network: it decrypts the packet and hands the
 * line to checkVector.
 */
using System.Collections;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace ADLinuxScanner.Tests
{
    /// <summary>
    /// Jobs 8 and 13: the magic packets of LinuxSecureLibs and the pcap sniffer that waits for them (needs root).
    /// </summary>
    public class PortKnockingTests
    {
        /// <summary>
        /// Makes a new UdpClient for each packet and sends the packet's ASCII bytes to 127.0.0.1.
        /// Nothing waits for a reply.
        /// </summary>
        private static void Send(string packet, int port)
        {
            using (UdpClient client = new UdpClient())
            {
                byte[] data = Encoding.ASCII.GetBytes(packet);
                client.Send(data, data.Length, "127.0.0.1", port);
            }
        }

        [Fact]
        public void ThreeMagicPacketsStartAScanAndATamperedOneIsDropped()
        {
            using (ServiceFolder folder = new ServiceFolder())
            {
                // The sniffer port comes from Func, so it is set before the sniffer starts, and
                // every Send below uses the same number.
                folder.Func.AD_LIN_UDPPORT = "44123";
                // The service object is not kept. Only the static sniff_device is closed in
                // finally, so capture stops even when an assertion fails.
                new PortKnockingService(ref folder.Func).StartUDPSniffer();
                try
                {
                    // A packet sent before the sniffer logs that it is waiting could be missed, so
                    // the test waits for that line first. On timeout the log becomes the failure
                    // message.
                    Assert.True(ServiceFolder.WaitFor(() => folder.Log.Contains("Warte auf <Magic Packets>")), folder.Log);
                    ArrayList packets = new LinuxSecureLibs().getSecureMatrix();
                    string tampered = (string)packets[0];
                    // Switches the character at index 10 between '7' and '6', and any other
                    // character becomes '7'. The packet keeps its 64 characters but no longer
                    // matches; for example "…7…" at that index becomes "…6…".
                    tampered = tampered.Substring(0, 10) + (tampered[10] == '7' ? '6' : '7') + tampered.Substring(11);
                    Send(tampered, 44123);
                    // The changed packet must be logged as dropped and must raise the alarm line
                    // before any real packet is sent.
                    Assert.True(ServiceFolder.WaitFor(() => folder.Log.Contains("Das Paket wird verworfen.")));
                    Assert.Contains("Intrusion Detection Alarm", folder.Log);

                    // The packets go out in matrix order, 200 ms apart. The third is expected to
                    // be accepted, and the scan it starts writes the result file.
                    foreach (string packet in packets)
                    {
                        Send(packet, 44123);
                        Thread.Sleep(200);
                    }
                    Assert.True(ServiceFolder.WaitFor(() => System.IO.File.Exists(folder.ResultFile)), folder.Log);
                    Assert.Contains("Das UDP-Paket Nr.[3] ist ok.", folder.Log);
                }
                finally
                {
                    // as the service stops
                    PortKnockingService.sniff_device?.Close();
                }
            }
        }

        [Fact]
        public void EachMagicPacketPassesTheCheckAndAChangedOneDoesNot()
        {
            using (ServiceFolder folder = new ServiceFolder())
            {
                foreach (string packet in new LinuxSecureLibs().getSecureMatrix())
                {
                    Assert.Equal(64, packet.Length);
                    string line = LinuxSecureLibs.DecryptText(packet);
                    // checkVector is expected to answer "00" for each decrypted line. Putting "99"
                    // in characters 2–3, or cutting the line to 30 characters, must answer an
                    // empty string, so both a wrong vector and a short line are refused.
                    Assert.Equal("00", LinuxSecureLibs.checkVector(line, ref folder.Func));

                    string otherVector = line.Substring(0, 2) + "99" + line.Substring(4);
                    Assert.Equal("", LinuxSecureLibs.checkVector(otherVector, ref folder.Func));
                    Assert.Equal("", LinuxSecureLibs.checkVector(line.Substring(0, 30), ref folder.Func));
                }
            }
        }
    }
}
