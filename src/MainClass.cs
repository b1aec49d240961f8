/*
 * Drives the service lifecycle through static members that share one DRARIRAHelpFunctions instance
 * and one LinuxInternTimer. startOfService loads the config file and logs the resulting
 * parameters. precheckService then loads local and remote settings, runs one local scan and starts
 * the UDP sniffer, while stopOfService closes the sniffer and disables the three timers. Remote
 * settings come over WebDAV or a CIFS share, chosen by AD_SCAN_ConnectionType, and after either
 * path the timer settings are reread and printed.
 */
using System;
using System.ServiceProcess;

namespace ADLinuxScanner {
	class MainClass {

		////////////////////////////////////////////////////////////////////////////
		// VARIABLEN
		////////////////////////////////////////////////////////////////////////////

		public static DRARIRAHelpFunctions drariraFunc = new DRARIRAHelpFunctions();
		/// <summary>
		/// Static initializers run in textual order, so drariraFunc already exists when it is
		/// passed here; placing this field above it would hand the timer a null reference.
		/// </summary>
		public static LinuxInternTimer intTimer = new LinuxInternTimer(ref drariraFunc);


		////////////////////////////////////////////////////////////////////////////
		// FUNKTIONEN
		////////////////////////////////////////////////////////////////////////////

		public MainClass()
		{
		}

		////////////////////////////////////////////////////////////////////////////
		// Diese Funktion wird beim start des Services aufgerufen. Sie arbeitet es
		// ab und kehrt dann direkt zurück, so dass der Service in diesem Moment
		// nicht beendet wird.
		////////////////////////////////////////////////////////////////////////////
		public static void startOfService()
		{	
			// Reading the config first makes the parameters logged below reflect the config file.
			drariraFunc.readConfigFile();

			drariraFunc.write2log("*** " + drariraFunc.SERVICE_NAME + " [" + drariraFunc.SCANNER_VERSION + "] wird gestartet ***", 0);
			drariraFunc.write2log(" ------------------------------------------", 2);
			drariraFunc.write2log(" Folgende (lokale) Parameter wurden ermittelt:", 2);
			drariraFunc.write2log("   LOG_FILE_NAME          :\t" + drariraFunc.LOG_FILE, 2);
			drariraFunc.write2log("   LOG_MODE               :\t" + drariraFunc.LOG_MODE.ToString(), 2);
			drariraFunc.write2log("   SCAN_MODE              :\t" + drariraFunc.SCAN_MODE.ToString(), 2);
			drariraFunc.write2log("   CHECK_INI_FILE         :\t" + drariraFunc.CHECK_INI_FILE.ToString(), 2);
			drariraFunc.write2log("   CHECK_INI_FILE_INTERVAL:\t" + drariraFunc.CHECK_INI_FILE_INTERVALL.ToString(), 2);
			drariraFunc.write2log("   IGEL_SCAN              :\t" + drariraFunc.IGEL_SCAN_MODE.ToString(), 2);
			drariraFunc.write2log("   MACOSX_SCAN            :\t" + drariraFunc.MACOSX_SCAN_MODE.ToString(), 2);
			drariraFunc.write2log(" ------------------------------------------", 2);
			drariraFunc.write2log(" Umgebung wurde erfolgreich vorbereitet. Service wird in 5 Sekunden gestartet ...", 2);
		}

		/// <summary>
		/// Gentle stop function.
		/// </summary>
		public static void stopOfService()
		{
			drariraFunc.write2log(" Service " + drariraFunc.SERVICE_NAME + " wird beendet ...", 2);
			drariraFunc.write2log(" Sniffer-Device wird geschlossen ...", 2);
			// sniff_device stays null until StartUDPSniffer selects a device, hence the check
			// before closing.
			if(PortKnockingService.sniff_device != null)
				PortKnockingService.sniff_device.Close();
			drariraFunc.write2log(" Scheduler-Timer wird deaktiviert ...", 2);
			// Only the Enabled flags are cleared; the timer objects themselves remain in place.
			intTimer.sched_timer.Enabled = false;
			drariraFunc.write2log(" ConfigReader-Timer wird deaktiviert ...", 2);
			intTimer.config_timer.Enabled = false;
			drariraFunc.write2log(" Main-Timer wird deaktiviert ...", 2);
			intTimer.main_timer.Enabled = false;
			drariraFunc.write2log("*** " + drariraFunc.SERVICE_NAME + " wurde beendet ***", 0);
		}

		/// <summary>
		/// Function precheck [mainly] Sniffer.
		/// </summary>
		public static void precheckService()
		{
			// Everything runs inside one try, so an exception from the settings reads, printing or
			// the startup scan skips the sniffer start and is only logged.
			try {
				drariraFunc.write2log(" Prueffe, ob die Datei [/tmp/" + drariraFunc.AD_WIN_TMP_FILE + "] vorhanden ist ...", 2);
				readAllSettings();

				// to get info for next timeinterval
				if(drariraFunc.SCAN_MODE == 0 && drariraFunc.CHECK_INI_FILE == 1) {
					// force read remote-file
					drariraFunc.write2log(" Starte readSettingsFromNetwork(false) ...", 2);
					// When these conditions hold, readAllSettings has already fetched remotely
					// with full_debug true, so startup performs a second network read here without
					// the status message and first-run output.
					readSettingsFromNetwork(false);
				}

				drariraFunc.printRemoteSettings();
				drariraFunc.printScheduledSettings();

				// Always Start Scanner on startup
				drariraFunc.write2log(" ScanOnStart --> Lokaler Scan wird gestartet ...", 2);
				DRARIRAScanner drariraScanner = new DRARIRAScanner(ref drariraFunc);
				// The scan runs synchronously, so the sniffer below starts only after it returns.
				drariraScanner.runLocalScan();
				drariraScanner = null;

				drariraFunc.write2log(" UDP-Sniffer wird initialisiert ...", 2);
				PortKnockingService pkSvc = new PortKnockingService(ref drariraFunc);
				// StartUDPSniffer returns once capture has begun; later packets are handled on the
				// capture thread.
				pkSvc.StartUDPSniffer();
			} catch(Exception er) {
				drariraFunc.write2log("ERROR in <precheckService>:" + er.Message, 1);
			}
		}

		/// <summary>
		/// Read config and remote settings.
		/// </summary>
		public static void readAllSettings()
		{
			// When checkFirstStart returns true, local settings are read before the network fetch.
			// Otherwise the fetch comes first, so readSettings, readScannerTimerSettings and
			// readConfigFile run after any INI copied from the share.
			try {
				if(drariraFunc.checkFirstStart()) {
					drariraFunc.readSettings();
					drariraFunc.printRemoteSettings();
					if(drariraFunc.SCAN_MODE == 0 && drariraFunc.CHECK_INI_FILE == 1) {
						readSettingsFromNetwork(true);
					}
				} else {
					if(drariraFunc.SCAN_MODE == 0 && drariraFunc.CHECK_INI_FILE == 1)
					{
						readSettingsFromNetwork(true);
					}

					drariraFunc.readSettings();
					drariraFunc.readScannerTimerSettings(); // Read Timer values from remote share INI which controls the drarira_scheduler.pl|service
					drariraFunc.readConfigFile();
				}
			} catch(Exception er) {
				drariraFunc.write2log("ERROR in <readAllSettings>:" + er.Message, 1);
			}
		}

		/// <summary>
		/// Function to read remote config via WebDAV or Samba.
		/// </summary>
		/// <param name="full_debug">Boolean, if true, the first WebDAV-Ready test and osx-mnt-info is shown.</param>
		public static void readSettingsFromNetwork(bool full_debug)
		{
			try {
				drariraFunc.write2log("  <ConnectionType> == " + drariraFunc.AD_SCAN_ConnectionType, 2);
				// Only the exact value "1" selects WebDAV; any other value takes the CIFS path,
				// which is skipped entirely when AD_WIN_NETPATH is empty.
				if (drariraFunc.AD_SCAN_ConnectionType == "1") {
					// WEBDAV settings
					WebDAVClient wdClient = new WebDAVClient(ref drariraFunc);
					
					drariraFunc.write2log(" Prueffe, ob WebDAV-Server / URL [" + drariraFunc.AD_SCAN_WebDAVUrl + "] erreichbar ist ...", 3);
					// .Result blocks this thread until the readiness check finishes; an exception
					// from the task surfaces as an AggregateException caught below.
					if(wdClient.IsWebDAVServerReady().Result) {
						if(full_debug) {
							drariraFunc.write2log(" URL [" + drariraFunc.AD_SCAN_WebDAVUrl + "] ist erreichbar.", 2);
							drariraFunc.write2log(" Schreibe STATUS_OK-Meldung auf SHARE ....", 2);
							wdClient.writeMessageOnShare("Installation von AD Linux Scanner erfolgreich abgeschlossen.", 0);
						}
						drariraFunc.write2log(" starte IsSettingsFileNewer() ....", 2);
						if(wdClient.IsSettingsFileNewer()) {
							drariraFunc.write2log(" Kopiere die Konfigurationsdatei für ADLinuxScanner vom Windows-SHARE ....", 0);
							// MACOSX_SCAN_MODE is checked last, so when both modes are 1 the Mac
							// file is copied instead of the IGEL one.
							string config_file = drariraFunc.AD_WIN_SETTINGS_FILE;
							if(drariraFunc.IGEL_SCAN_MODE == 1) {
								config_file = drariraFunc.AD_WIN_SETTINGS_FILE4IGEL;
							}
							if(drariraFunc.MACOSX_SCAN_MODE == 1) {
								config_file = drariraFunc.AD_WIN_SETTINGS_FILE4MAC;
							}
							if(wdClient.CopyINIFromShare(config_file))
							{
								drariraFunc.write2log(" Ok, die INI-Datei [" + config_file + "] wurde ohne Fehler via WebDAV übertragen.", 0);
								drariraFunc.write2log(" ScannerTimer-Einstellungen werden ausgelesen ...", 2);
								drariraFunc.readScannerTimerSettings();  //Read Timer values from remote share INI which controls the drarira_scheduler.pl|service
								if(full_debug)
									drariraFunc.printScheduledSettings();
							}
							else
							{
								// Konnte nicht kopiert werden, weil z.B. per INI ScriptServer-Zuordnung nicht gesetzt
								// oder nur auf lokale Datei gepollt wird.
								drariraFunc.write2log(" Fehler: Die INI-Datei konnte nicht übertragen werden!", 1);
							}
						}
						else {
							drariraFunc.write2log(" Lokale- und Remote-Einstellungsdateien sind identisch.", 3);
						}
					} else {
						drariraFunc.write2log(" Fehler: WebDAV Ressource [" + drariraFunc.AD_SCAN_WebDAVUrl + "] ist nicht erreichbar!", 1);
					}
					wdClient = null;
				} else {
					// CIFS / SMB settings
					if(drariraFunc.AD_WIN_NETPATH != "")
					{
						CIFSClientLibs cifsClient = new CIFSClientLibs(ref drariraFunc);
						
						drariraFunc.write2log(" Prueffe, ob die SHARE [" + drariraFunc.AD_WIN_NETPATH + "] erreichbar ist ...", 3);
						if(cifsClient.checkRemoteShare()) {
							if(full_debug) {
								drariraFunc.write2log(" SHARE [" + drariraFunc.AD_WIN_NETPATH + "] ist erreichbar.", 2);
								drariraFunc.write2log(" Schreibe STATUS_OK-Meldung auf SHARE ....", 2);
								cifsClient.writeMessageOnShare("Installation von AD Linux Scanner erfolgreich abgeschlossen.", 0);
							}
							if(cifsClient.isSettingsFileNewer()) {
								drariraFunc.write2log(" Kopiere die Konfigurationsdatei für ADLinuxScanner vom Windows-SHARE ....", 0);
								string config_file = drariraFunc.AD_WIN_SETTINGS_FILE;
								if(drariraFunc.IGEL_SCAN_MODE == 1){
									config_file = drariraFunc.AD_WIN_SETTINGS_FILE4IGEL;
								}
								if(drariraFunc.MACOSX_SCAN_MODE == 1){
									config_file = drariraFunc.AD_WIN_SETTINGS_FILE4MAC;
								}
								if(cifsClient.copyINIFromShare(config_file))
								{
									drariraFunc.write2log(" Ok, die INI-Datei [" + config_file + "] wurde ohne Fehler übertragen.", 0);
									drariraFunc.write2log(" ScannerTimer-Einstellungen werden ausgelesen ...", 2);
									drariraFunc.readScannerTimerSettings();  //Read Timer values from remote share INI which controls the drarira_scheduler.pl|service
									if(full_debug)
										drariraFunc.printScheduledSettings();
								}
								else
								{
									// Konnte nicht kopiert werden, weil z.B. per INI ScriptServer-Zuordnung nicht gesetzt
									// oder nur auf lokale Datei gepollt wird.
									drariraFunc.write2log(" Fehler: Die INI-Datei konnte nicht übertragen werden!", 1);
								}
							}
							else {
								drariraFunc.write2log(" Lokale- und Remote-Einstellungsdateien sind identisch.", 3);
							}
							
							// Unmounting happens only after the share proved reachable, and only
							// for the Mac or IGEL mode that is set to 1.
							if(drariraFunc.MACOSX_SCAN_MODE == 1){
								if(cifsClient.UnmountMacOSShare()) {
									drariraFunc.write2log("MACOSX CIFS-Freigabe wurde ohne Fehler getrennt", 0);
								} else {
									drariraFunc.write2log(" Fehler: MACOSX CIFS-Freigabe konnte nicht getrennt werden!", 1);
								}
							}
							if(drariraFunc.IGEL_SCAN_MODE == 1){
								if(cifsClient.UnmountIGELShare()) {
									drariraFunc.write2log("IGEL CIFS-Freigabe wurde ohne Fehler getrennt", 0);
								} else {
									drariraFunc.write2log(" Fehler: IGEL CIFS-Freigabe konnte nicht getrennt werden!", 1);
								}
							} 
						} else {
							drariraFunc.write2log(" Fehler: SHARE [" + drariraFunc.AD_WIN_NETPATH + "] ist nicht erreichbar!", 1);
						}
						cifsClient = null;
					} else {
						// AD_WIN_NETPATH is empty! do not check share.
					}
				}

				// These run after either connection type, whether or not a copy happened, so timer
				// settings are reread even when the server or share was unreachable.
				drariraFunc.readScannerTimerSettings();  //Read Timer values from remote share INI which controls the drarira_scheduler.pl|service
				drariraFunc.printScheduledSettings();
				drariraFunc.printRemoteSettings();
			} catch(Exception er) {
				// Any exception skips the remaining steps, including the trailing reread, and is
				// logged at level 1.
				drariraFunc.write2log("ERROR in <readSettingsFromNetwork>:" + er.Message, 1);
			}
		}
	}
}
