/*
 * Listens on one capture device for UDP datagrams to a configured port and starts a local scan
 * after every third payload that passes verification. StartUDPSniffer picks the device, opens it
 * with a port filter and starts capturing. Each captured packet reaches device_OnPacketArrival,
 * which decodes the payload as ASCII, verifies it through LinuxSecureLibs.DecryptText and
 * checkVector, and counts accepted packets in a static counter. All state is static, so every
 * handler uses the DRARIRAHelpFunctions of the last constructed instance.
 */
using System;
using SharpPcap;
using SharpPcap.LibPcap;
using PacketDotNet;

using System.Text.RegularExpressions;
using System.Net;            // DNS
using System.ComponentModel;


namespace ADLinuxScanner
{
	/// <summary>
	/// Define service-vars and all needed methods to startup an sniffer.
	/// </summary>
	public class PortKnockingService {
		private static DRARIRAHelpFunctions drariraFunc;
		/// <summary>
		/// Position of the next accepted packet in a group of three, running 1 to 3; rejected
		/// packets leave it unchanged, so valid, rejected, valid, valid triggers a scan on the
		/// fourth datagram.
		/// </summary>
		private static int packet_counter;

		/// <summary>
		/// Public so stopOfService can close it; null until StartUDPSniffer chooses a device.
		/// </summary>
		public static ICaptureDevice sniff_device;
		

		public PortKnockingService(ref DRARIRAHelpFunctions drariraFunc_ref)
		{
			drariraFunc = drariraFunc_ref;
			packet_counter = 1;
		}

		public void StartUDPSniffer()
		{
			try {
				string AD_LIN_UDPPORT = drariraFunc.AD_LIN_UDPPORT;
				// An empty or "0" port setting falls back to 44000.
				if(AD_LIN_UDPPORT == "" || AD_LIN_UDPPORT == "0")
					AD_LIN_UDPPORT = "44000";

				String ver = SharpPcap.Pcap.SharpPcapVersion.ToString();
				drariraFunc.write2log("--- DRARIRA Sniffer Service wird gestartet ---", 0);
				drariraFunc.write2log(" Installierte PCAP Version: v" + ver, 2);

				drariraFunc.write2log("--- vor getDevice ---", 3);
				CaptureDeviceList devices = SharpPcap.CaptureDeviceList.Instance;
				drariraFunc.write2log("--- nach getDevice ---", 3);

				// If no device exists, print error
				if (devices.Count < 1) {
					drariraFunc.write2log("Fehler: No device found on this machine", 1);
					drariraFunc.write2log("UDP-Sniffer wird beendet!", 1);
					return;
				}
				
				string drarira_active_interface="";
				if(drariraFunc.MACOSX_SCAN_MODE == 1){
					// einfach aktives interface raussuchen und ende
					drariraFunc.write2log(" MAC OS - Ermittele aktives Interface ...", 3);
					// On macOS the default route's interface name is looked up through the shell
					// and later compared with each lowercased device name.
					drarira_active_interface = drariraFunc.RunCmdWithPipe("/bin/bash", "-c \"/sbin/route get default | /usr/bin/grep interface | /usr/bin/awk '{print $2}'\"");
					drariraFunc.write2log("  -> ACTIVE_IF=[" + drarira_active_interface + "]", 3);
				}

				int z=0;
				int chosenDevice = 0;
				int device_found_flag=0;
				drariraFunc.write2log("Ermittelte Interfaces:", 2);
				// A device named any, in any case, wins at once; in macOS mode the looked-up
				// interface also matches, or, when that lookup is empty, the first name starting
				// with en. z counts the devices passed before a match.
				foreach(ICaptureDevice dev in devices) {
					drariraFunc.write2log(" - " + z.ToString() + ") " + dev.Name + " " + dev.Description, 2);

					if(dev.Name.ToLower() == "any") {
						drariraFunc.write2log(" Starte UDP-SNIFF auf Interface[" + z.ToString() + "] -> [" + dev.Name + "]", 2);
						device_found_flag = 1;
						chosenDevice = z;
						break;
					}
					if(drariraFunc.MACOSX_SCAN_MODE == 1){
						// wenn active nicht ermittelt werden kann, muss die lösung nach dem ersten 'en'-interface greifen
						if(drarira_active_interface != "") {
							if(dev.Name.ToLower() == drarira_active_interface) {
								drariraFunc.write2log(" MAC OS X - Starte UDP-SNIFF auf aktivem Interface[" + z.ToString() + "] -> [" + dev.Name + "]", 2);
								device_found_flag = 1;
								chosenDevice = z;
								break;
							}
						} else {
							if(dev.Name.StartsWith("en", StringComparison.InvariantCultureIgnoreCase)) {
								drariraFunc.write2log(" MAC OS X - Starte UDP-SNIFF auf Interface[" + z.ToString() + "] -> [" + dev.Name + "]", 2);
								device_found_flag = 1;
								chosenDevice = z;
								break;
							}
						}
					}

					z++;
				}

				if(device_found_flag == 0) {
				// Fallback
					chosenDevice = z-1;
					drariraFunc.write2log(" Starte UDP-SNIFF auf Interface[" + chosenDevice.ToString() + "] -> [" + devices[chosenDevice].Name + "] : WARN ==> (any-IF was not found?!)", 2);
				}
				
				sniff_device = devices[chosenDevice];
				
				// Hier bauen wir einen Filter zusammen... In unserem Fall nur UDP-Paket auf definiertem Port
				sniff_device.OnPacketArrival += new PacketArrivalEventHandler(device_OnPacketArrival);
				// DeviceModes.None opens without promiscuous mode with a 1000 ms read timeout; the
				// filter is set after Open because it is compiled against the open device.
				sniff_device.Open(DeviceModes.None, 1000);
				String filter_str = "udp and dst port " + AD_LIN_UDPPORT;
				drariraFunc.write2log(" Setze PCAP-Filter auf: [" + filter_str + "]", 2);
				sniff_device.Filter = filter_str;
				
				drariraFunc.write2log(" Warte auf <Magic Packets> ...", 0);
				// Capture runs on a background thread, so this method returns and packet events
				// arrive on that thread.
				sniff_device.StartCapture();

			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <StartUDPSniffer>:" + ex.Message, 1);
			}
		}


		/// <summary>
		/// Non-UDP packets are ignored; a UDP packet whose parent is not IP leaves ipPacket null,
		/// and the resulting exception is logged.
		/// </summary>
		private static void device_OnPacketArrival(object sender, PacketCapture e) {
			try {
				// Packeterhalt des UDP-Pakets
				RawCapture rawPacket = e.GetPacket();
				DateTime time = rawPacket.Timeval.Date;
				var packet = PacketDotNet.Packet.ParsePacket(rawPacket.LinkLayerType, rawPacket.Data);
				var udpPacket = packet.Extract<UdpPacket>();

				if(udpPacket != null) {
					IPPacket ipPacket = udpPacket.ParentPacket as IPPacket;

					// Ausgabe des UDP-Paket Inhalts und vorberechneter Checksumme
					string msg = String.Format(" Treffer!\n\t\tSrc: {0} -> Dst: {1}",ipPacket.SourceAddress.ToString() + ":" + udpPacket.SourcePort.ToString(),
					ipPacket.DestinationAddress.ToString() + ":" + udpPacket.DestinationPort.ToString());
					msg += String.Format("\n\t\tUm: {0}:{1}:{2},{3}, Datagramm Groesse: {4}", 
					                           time.Hour, time.Minute, time.Second, time.Millisecond, udpPacket.Length.ToString());
					msg += String.Format("\n\t\tData: [{0}]", convertByteArrayToString(udpPacket.PayloadData));

					drariraFunc.write2log(msg, 2);

					// analyse_func()
					drariraFunc.write2log(" Das UDP-Paket wird analysiert ...", 2);
					// ASCII decoding turns bytes above 0x7F into '?', so only hex-digit payloads
					// as produced by CryptText can decrypt correctly.
					if(analyseUDPdata(convertByteArrayToString(udpPacket.PayloadData))) {
						drariraFunc.write2log(" Das UDP-Paket Nr.[" + packet_counter.ToString() + "] ist ok.", 2);
						// After the third accepted packet the counter resets to 1 and the scan
						// runs inside this handler before it returns.
						if(packet_counter < 3) {
							packet_counter++;
						} else {
							// fork ScannerMain / ScannerClient
							packet_counter = 1;
							drariraFunc.write2log(" Lokaler Scan wird gestartet ...", 2);
							forkLocalScan();
						}
					}
					else {
						drariraFunc.write2log(" Das Paket wird verworfen.", 0);
					}
				}
			} catch(Exception er) {
				drariraFunc.write2log("ERROR in <device_PcapOnPacketArrival>:" + er.Message, 1);
			}
		}


		/// <summary>
		/// Accepts when checkVector returns a non-empty tag, which needs a decrypted line in the
		/// 32-character layout from getSecureMatrix, i.e. 64 hex digits on the wire.
		/// </summary>
		private static bool analyseUDPdata(String udpData) {
			bool isOk = false;
			try {
				string line2check = LinuxSecureLibs.DecryptText(udpData);
				string key = LinuxSecureLibs.checkVector(line2check, ref drariraFunc);
				if(key != "") {
					isOk = true;
				} else {
					drariraFunc.write2log(" Achtung: Das UDP-Datagramm passt nicht - Intrusion Detection Alarm!", 1);
				}
			} catch(Exception er) {
				drariraFunc.write2log("ERROR in <analyseUDPdata>:" + er.Message, 1);
			}

			return isOk;
		}


		/// <summary>
		/// Convert byte[] to string
		/// </summary>
		/// <returns>The byte array to string.</returns>
		/// <param name="input">Input.</param>
		private static String convertByteArrayToString(byte[] input) {
			System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
			return enc.GetString(input);
		}

		/// <summary>
		/// The scan runs synchronously on the calling thread; errors are logged, and the packet
		/// counter has already been reset by then.
		/// </summary>
		private static void forkLocalScan() {
			try {
				DRARIRAScanner drariraScanner = new DRARIRAScanner(ref drariraFunc);
				drariraScanner.runLocalScan();
			} catch(Exception er) {
				drariraFunc.write2log("ERROR in <forkLocalScan>:" + er.Message, 1);
			}
		}
	}
}
