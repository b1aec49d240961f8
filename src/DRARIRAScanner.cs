/*
 * Builds a hardware and software inventory of the local machine as one XML document and hands it
 * to a management server. runLocalScan is the entry point: it guards the run with a lock file,
 * then takes one of two paths. Either an external Mac OS X script writes the XML itself, or lshw
 * runs and ParseLSHW turns the lshw XML, /proc and /etc files and command output into fixed
 * sections under one XML root. Every section builder receives the lshw document, its own container
 * element and the output document; it appends child elements to the container and logs errors
 * instead of throwing. The finished file is uploaded by WebDAV or copied to a CIFS share, unless
 * SCAN_MODE selects offline mode. Settings, paths, command runners and logging all come from the
 * shared DRARIRAHelpFunctions instance.
 */
using System;
using System.Threading;
using System.IO; 
using System.Text.RegularExpressions; // Regular Expressions
using System.Xml;
using System.Collections;
using System.Collections.Generic;


using Microsoft.Win32;
using PacketDotNet;
using SharpPcap;
using SharpPcap.LibPcap;

namespace ADLinuxScanner
{
    /// <summary>
    /// The scanner keeps no state of its own besides the helper. It must be constructed with the
    /// helper before runLocalScan or ParseLSHW is called, because every member reads its settings,
    /// runs its commands and writes its log through that helper.
    /// </summary>
    public class DRARIRAScanner
    {
        /// <summary>
        /// Static, so it is shared by every instance and by the static helpers such as
        /// GetIGELServices, GetIGELSoftware and GetMonitors. Constructing a second scanner replaces
        /// the reference for all of them, and the static helpers need a constructor to have run
        /// first because they log and run commands through it.
        /// </summary>
        private static DRARIRAHelpFunctions drariraFunc;

        /// <summary>
        /// Stores the caller's helper in the static field. Only the reference is kept, so later
        /// changes to the helper's settings are seen by the scanner without constructing it again.
        /// </summary>
        public DRARIRAScanner(ref DRARIRAHelpFunctions drariraFunc_ref)
        {
            drariraFunc = drariraFunc_ref;
        }

        /// <summary>
        /// prüft, ob ein Wert gefahrlos als Argument an ein externes Kommando übergeben werden kann.
        /// </summary>
        private static bool IsSafeCmdArg(string arg)
        {
            // Returns true only for a non-null string made entirely of ASCII letters, digits and
            // the characters _ . / : @ -. Spaces, quotes, semicolons and similar characters make
            // it false. Because of the star quantifier the empty string also returns true. Callers
            // test a value with it before putting that value into a command line for RunCmd or
            // vget. Example: "eth0" and "/dev/sda1" pass, "eth0; x" does not.
            return arg != null && Regex.IsMatch(arg, "^[A-Za-z0-9_./:@\\-]*$");
        }

        /// <summary>
        /// setzt Lock für einen Scan des Clients.
        /// </summary>
        private void _lockLocalScan()
        {
            // Creating the file is what marks a scan as running. runLocalScan only checks whether
            // the file exists, so the text written into it is informational. The append flag means
            // an existing file is extended, not truncated.
            StreamWriter sr = null;
            try
            {
                sr = new StreamWriter(drariraFunc.SCANNER_LOCKER, true);
                // Nothing in this class reads this text back; only the presence of the file
                // matters.
                sr.WriteLine("Local Scan is running ... Please wait.");
                sr.Close();
            }
            catch (Exception ex)
            {
                // A failure to create the file is only logged. runLocalScan still sets its
                // ownership flag after this call and will try to delete the file in its finally
                // block.
                drariraFunc.write2log("ERROR in <_lockLocalScan>:" + ex.Message, 1);
            }
        }

        /// <summary>
        /// Entfernt den Lock für den Client
        /// </summary>
        private void _unlockLocalScan()
        {
            // Deleting the file releases the lock for the next scan. The existence check makes a
            // repeated call do nothing. A delete failure is only logged, so the file can stay
            // behind, and later scans then refuse to start until it is removed.
            try
            {
                //Lock aus Dir entfernen damit der Server kommunizieren kann
                if (File.Exists(drariraFunc.SCANNER_LOCKER))
                {
                    File.Delete(drariraFunc.SCANNER_LOCKER);
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_unlockLocalScan>:" + ex.Message, 1);
            }
        }

        /// <summary>
        /// startet den lokalen Scan
        /// </summary>
        public void runLocalScan()
        {
            // Records whether this call created the lock. The method checks the lock, creates it,
            // produces the XML file by one of two paths, transfers it unless SCAN_MODE is nonzero,
            // and removes the lock in finally. Failures are logged, nothing is returned or thrown,
            // so callers learn the outcome only from the log.
            bool bLockedByThisScan = false;
            try
            {
                //lokalem Scan und Übertragung der Ergebnisse via Netz an ADManager
                //setze Lock
                if (!File.Exists(drariraFunc.SCANNER_LOCKER))
                {
                    // Reached only when no lock file exists. When the file is already there, the
                    // final else branch only logs and the run ends without scanning or
                    // transferring anything.
                    drariraFunc.write2log(" Lock-File wird angelegt ...", 2);
                    _lockLocalScan();
                    bLockedByThisScan = true;

                    //MAC OS X Scan-Modus
                    if (drariraFunc.MACOSX_SCAN_MODE == 1)
                    {
                        // MACOSX_SCAN_MODE equal to 1 selects the external shell script path; any
                        // other value uses lshw and ParseLSHW.
                        drariraFunc.write2log(" Starte MAC OS X Scan ...", 0);
                        // A zero exit code is the only signal that the shell script produced
                        // `DRARIRA_MACOSX_XML`. Any other code skips the rename and the upload.
                        int ret = drariraFunc.RunMacosxCmdAndGetExitcode("/bin/bash", drariraFunc.DRARIRA_MACOSX_SCRIPT);
                        // GetXMLName supplies the final file name. The script writes to the fixed
                        // DRARIRA_MACOSX_XML path and that file is renamed to this name, so both
                        // scan paths transfer files named by the same helper method.
                        string nextFilename = drariraFunc.GetXMLName();
                        // Logged before the exit code is checked, so the script's output name
                        // appears in the log even when the script failed.
                        drariraFunc.write2log(" Ergebnisdatei: [" + drariraFunc.DRARIRA_MACOSX_XML + "]", 2);
                        if (ret == 0)
                        {
                            drariraFunc.write2log(" Temporäre Ergebnisdatei: [" + drariraFunc.DRARIRA_MACOSX_XML + "] wird in [" + nextFilename + "] umbenannt ...", 0);
                            // File.Move does not overwrite an existing target, so a leftover file
                            // with the final name is deleted first. If the script's output file is
                            // missing, Move throws; the outer catch logs it and the lock is still
                            // released in finally.
                            if (File.Exists(nextFilename)) File.Delete(nextFilename);
                            File.Move(drariraFunc.DRARIRA_MACOSX_XML, nextFilename);
                            // The rename result is checked before any transfer starts; a missing
                            // target skips the whole transfer block.
                            if (File.Exists(nextFilename))
                            {
                                // SCAN_MODE 0 means the result is transferred now. Any other value
                                // keeps the file locally (offline mode) and only logs that no
                                // transfer takes place.
                                if (drariraFunc.SCAN_MODE == 0)
                                {
                                    drariraFunc.write2log("Lokaler Scan wurde erfolgreich abgeschlossen. Starte Transfer an AD Manager ...", 0);
                                    drariraFunc.write2log("  <ConnectionType> == " + drariraFunc.AD_SCAN_ConnectionType, 2);

                                    // ConnectionType is compared as the string "1" for WebDAV.
                                    // Every other value, including an empty one, falls through to
                                    // the CIFS copy.
                                    if (drariraFunc.AD_SCAN_ConnectionType == "1")
                                    {
                                        drariraFunc.write2log(" Ergebnisse werden via WebDAV an AD Manager übertragen...", 0);
                                        // A new client is created for each transfer from the same
                                        // helper, so it reads the WebDAV settings from there.
                                        WebDAVClient webdavClient = new WebDAVClient(ref drariraFunc);
                                        // .Result blocks this thread until the asynchronous upload
                                        // finishes. An exception from the upload surfaces here
                                        // wrapped in an AggregateException and is logged by the
                                        // outer catch.
                                        bool bRes = webdavClient.UploadFile2WebDAV(nextFilename).Result;
                                        if (bRes)
                                        {
                                            drariraFunc.write2log(" WebDAV - Transfer an [" + drariraFunc.AD_SCAN_WebDAVUrl + "] wurde erfolgreich abgeschlossen!", 0);
                                        }
                                        else
                                        {
                                            drariraFunc.write2log(" Fehler: Scan-Datei konnte nicht via WebDAV übertragen werden!", 1);
                                        }
                                    }
                                    else
                                    {
                                        // An empty AD_WIN_NETPATH is reported as a missing
                                        // configuration file, which is why the else branch logs
                                        // AD_WIN_TMP_FILE as well.
                                        if (drariraFunc.AD_WIN_NETPATH != "")
                                        {
                                            CIFSClientLibs cifs_client = new CIFSClientLibs(ref drariraFunc);
                                            // Keeps only the text after the last '/':
                                            // "/a/b/scan.xml" gives "scan.xml". With no '/'
                                            // LastIndexOf returns -1, so Substring(0) keeps the
                                            // whole name.
                                            string short_fn = nextFilename.Substring(nextFilename.LastIndexOf("/") + 1);
                                            // Stays true when the share is already ready, so no
                                            // mount is attempted in that case. Only a failed mount
                                            // sets it to false, which then skips both the copy and
                                            // the unmount.
                                            bool bCopy2CIFSOK = true;
                                            if (!cifs_client.IsMacOSShareReady()) {
                                               if (!cifs_client.MountMacOSRemoteShare()) {
                                                   drariraFunc.write2log(" Fehler: Die CIFS Freigabe konnte nicht gemountet werden!", 1);
                                                   bCopy2CIFSOK = false;
                                               }
                                            }
                                            if (bCopy2CIFSOK)
                                            {
                                                // Overwrites a file of the same name on the mounted
                                                // share. If Copy throws, control leaves for the
                                                // outer catch, and the unmount below does not run in
                                                // this call.
                                                File.Copy(nextFilename, drariraFunc.DRARIRA_MACOSX_MOUNT_POINT + "/" + short_fn, true);
                                                // Success is judged by the presence of the copied
                                                // file under the mount point after the copy.
                                                if (File.Exists(drariraFunc.DRARIRA_MACOSX_MOUNT_POINT + "/" + short_fn))
                                                {
                                                    drariraFunc.write2log(" CIFS/COPY - Transfer an [" + drariraFunc.AD_WIN_NETPATH + "] = MAC OS [" + drariraFunc.DRARIRA_MACOSX_MOUNT_POINT + "] wurde erfolgreich abgeschlossen!", 0);
                                                }
                                                else
                                                {
                                                    drariraFunc.write2log(" Fehler: Scan-Datei konnte nicht kopiert werden!", 1);
                                                }
                                                // Unmounts after every copy attempt, including when
                                                // the share was already mounted before this scan
                                                // started.
                                                if (cifs_client.UnmountMacOSShare())
                                                {
                                                    drariraFunc.write2log("CIFS-Freigabe wurde ohne Fehler getrennt", 0);
                                                }
                                                else
                                                {
                                                    drariraFunc.write2log(" Fehler: CIFS-Freigabe konnte nicht getrennt werden!", 1);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            drariraFunc.write2log(" Fehler: Scandatei wird nicht per SMB an ADManager übertragen, da NetPath nicht gesetzt ist!", 1);
                                            drariraFunc.write2log(" Fehler: Die Konfigurationsdatei [" + drariraFunc.AD_WIN_TMP_FILE + "] ist nicht vorhanden.", 1);
                                        }
                                    }
                               

                                }
                                else
                                {
                                    drariraFunc.write2log(" Scandatei wird nicht per SMB an ADManager übertragen, da OfflineScanModus gesetzt ist!", 0);
                                }
                            }
                            else
                            {
                                drariraFunc.write2log(" Fehler: Xml-Datei ist nicht vorhanden! [" + drariraFunc.DRARIRA_MACOSX_XML + "]", 1);
                            }
                        }
                        else
                        {
                            // Reached when the script's exit code was not 0; no rename or transfer
                            // is attempted then.
                            drariraFunc.write2log(" Fehler: Scandatei wurde nicht erstellt / Fehler beim Umbenennen!", 1);
                        }
                    }
                    else
                    {
                        // lshw path. RunLSHW returns the path of the lshw XML, and that file must
                        // exist before ParseLSHW is called.
                        drariraFunc.write2log(" Starte LSHW-Scan ...", 0);
                        string fn_out = drariraFunc.RunLSHW();
                        drariraFunc.write2log(" Ergebnisdatei: [" + fn_out + "]", 2);
                        //parse lshw xml and write all to DRARIRA-Xml
                        if (File.Exists(fn_out))
                        {
                            drariraFunc.write2log("LSHW.xml ist vorhanden. Starte Parsing & extra Scan ...", 0);
                            // ParseLSHW returns the path under which the output was saved, or ""
                            // when an exception occurred before the file name was chosen. An empty
                            // result skips the transfer.
                            string drarira_xml_name = ParseLSHW(fn_out);
                            if (drarira_xml_name != "")
                            {
                                if (drariraFunc.SCAN_MODE == 0)
                                {
                                    drariraFunc.write2log("Lokaler Scan wurde erfolgreich abgeschlossen. Starte Transfer an AD Manager ...", 0);
                                    drariraFunc.write2log("  <ConnectionType> == " + drariraFunc.AD_SCAN_ConnectionType, 2);

                                    if (drariraFunc.AD_SCAN_ConnectionType == "1")
                                    {
                                        drariraFunc.write2log(" Ergebnisse werden via WebDAV an AD Manager übertragen...", 0);
                                        // Same WebDAV transfer as in the Mac OS X branch, here for
                                        // the file written by ParseLSHW.
                                        WebDAVClient webdavClient = new WebDAVClient(ref drariraFunc);
                                        bool bRes = webdavClient.UploadFile2WebDAV(drarira_xml_name).Result;
                                        if (bRes)
                                        {
                                            drariraFunc.write2log(" WebDAV - Transfer an [" + drariraFunc.AD_SCAN_WebDAVUrl + "] wurde erfolgreich abgeschlossen!", 0);
                                        }
                                        else
                                        {
                                            drariraFunc.write2log(" Fehler: Scan-Datei konnte nicht via WebDAV übertragen werden!", 1);
                                        }
                                    }
                                    else
                                    {
                                        // NetPath is logged before the check, so an empty value is
                                        // visible in the log.
                                        drariraFunc.write2log("  <NetPath> == " + drariraFunc.AD_WIN_NETPATH, 2);
                                        if (drariraFunc.AD_WIN_NETPATH != "")
                                        {
                                            // Same file-name trimming as in the Mac OS X branch:
                                            // everything up to and including the last '/' is
                                            // removed.
                                            string short_fn = drarira_xml_name.Substring(drarira_xml_name.LastIndexOf("/") + 1);
                                            CIFSClientLibs cifs_client = new CIFSClientLibs(ref drariraFunc);
                                            // With IGEL_SCAN_MODE 1 the file is copied through a
                                            // locally mounted share (mount if not ready, copy,
                                            // unmount). Other modes hand the full path and the
                                            // bare name to transferXMLFile.
                                            if (drariraFunc.IGEL_SCAN_MODE == 1)
                                            {
                                                bool bCopy2CIFSOK = true;
                                                if (!cifs_client.IsIGELShareReady())
                                                {
                                                    if (!cifs_client.MountIGELRemoteShare())
                                                    {
                                                        drariraFunc.write2log(" Fehler: Die CIFS Freigabe konnte nicht gemountet werden!", 1);
                                                        bCopy2CIFSOK = false;
                                                    }
                                                }

                                                if (bCopy2CIFSOK)
                                                {
                                                    // Copy overwrites an existing file of the same name
                                                    // on the share. A throw here goes to the outer catch
                                                    // and skips the unmount below.
                                                    File.Copy(drarira_xml_name, drariraFunc.DRARIRA_IGEL_MOUNT_POINT + "/" + short_fn, true);
                                                    if (File.Exists(drariraFunc.DRARIRA_IGEL_MOUNT_POINT + "/" + short_fn))
                                                    {
                                                        drariraFunc.write2log(" CIFS/COPY - Transfer an [" + drariraFunc.AD_WIN_NETPATH + "] = IGEL [" + drariraFunc.DRARIRA_IGEL_MOUNT_POINT + "] wurde erfolgreich abgeschlossen!", 0);
                                                    }
                                                    else
                                                    {
                                                        drariraFunc.write2log(" Fehler: Scan-Datei konnte nicht kopiert werden!", 1);
                                                    }
                                                    // As in the Mac OS X branch, the share is unmounted
                                                    // after every copy attempt, whether or not this scan
                                                    // mounted it.
                                                    if (cifs_client.UnmountIGELShare())
                                                    {
                                                        drariraFunc.write2log("IGEL CIFS-Freigabe wurde ohne Fehler getrennt", 0);
                                                    }
                                                    else
                                                    {
                                                        drariraFunc.write2log(" Fehler: IGEL CIFS-Freigabe konnte nicht getrennt werden!", 1);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // transferXMLFile receives both the full local path
                                                // and the bare file name; its boolean result only
                                                // decides which line is logged.
                                                bool bRes = cifs_client.transferXMLFile(drarira_xml_name, short_fn);
                                                if (bRes)
                                                {
                                                    drariraFunc.write2log(" CIFS-Transfer an [" + drariraFunc.AD_WIN_NETPATH + "] wurde erfolgreich abgeschlossen!", 0);
                                                }
                                                else
                                                {
                                                    drariraFunc.write2log(" Fehler: Scandatei konnte nicht per SMB übertragen werden!", 1);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            drariraFunc.write2log(" Fehler: Scandatei wird nicht per SMB an ADManager übertragen, da NetPath nicht gesetzt ist!", 1);
                                            drariraFunc.write2log(" Fehler: Die Konfigurationsdatei [" + drariraFunc.AD_WIN_TMP_FILE + "] ist nicht vorhanden.", 1);
                                        }
                                    }
                                }
                                else
                                {
                                    drariraFunc.write2log(" Scandatei wird nicht per SMB an ADManager übertragen, da OfflineScanModus gesetzt ist!", 0);
                                }
                            }
                            else
                            {
                                // ParseLSHW returned "" because an exception occurred before the
                                // output file name was chosen.
                                drariraFunc.write2log(" Fehler: Scandatei wurde nicht erstellt!", 1);
                            }
                        }
                        else
                        {
                            // The path returned by RunLSHW does not exist, so nothing is parsed
                            // and nothing is transferred.
                            drariraFunc.write2log(" Fehler: LSHW.xml ist nicht vorhanden! [" + fn_out + "]", 1);
                        }
                    }
                }
                else
                {
                    // Another run's lock file exists. This run leaves it in place, and the finally
                    // block does not remove it because the ownership flag is still false.
                    drariraFunc.write2log(" Fehler: Scan-Prozess kann nicht gestartet werden, da ein anderer Scan gerade läuft.", 1);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the scan or transfer lands here. Because lock removal sits in
                // finally, a lock created by this run does not outlive a failed run.
                drariraFunc.write2log("ERROR in <runLocalScan>:" + ex.Message, 1);
            }
            finally
            {
                // Only the scan that set the lock removes it; another scan's lock stays.
                if (bLockedByThisScan)
                {
                    drariraFunc.write2log(" Scan-Locker wird entfernt ...", 2);
                    _unlockLocalScan();
                }
                // Logged on every exit path, including when another scan held the lock.
                drariraFunc.write2log(" Warte auf <Magic Packets> ...", 0);
            }
        }

        /// <summary>
        /// Writes the fixed root attributes. ip starts as AD_LIN_CLIENTIP, and when that is empty
        /// _getNACS later fills it with the first adapter address it finds. IGEL_SCAN_MODE is
        /// tested before MACOSX_SCAN_MODE, so with both set to 1 the generator is ADIgelScanner.
        /// groupID is always empty and SAVEDXML is always "0".
        /// </summary>
        private void CreateXMLHeader(ref XmlElement headerElem)
        {
            // devid and domain come from the helper's HOST_NAME and DOMAIN_NAME; _getNACS writes
            // the same two values into each adapter entry.
            headerElem.SetAttribute("devid", drariraFunc.HOST_NAME);
            headerElem.SetAttribute("ip", drariraFunc.AD_LIN_CLIENTIP);
            headerElem.SetAttribute("envid", "LOCALSCAN");
            headerElem.SetAttribute("domain", drariraFunc.DOMAIN_NAME);
            headerElem.SetAttribute("groupID", "");
            headerElem.SetAttribute("type", "PC");
            if (drariraFunc.IGEL_SCAN_MODE == 1)
            {
                headerElem.SetAttribute("generator", "ADIgelScanner");
            }
            else if (drariraFunc.MACOSX_SCAN_MODE == 1)
            {
                headerElem.SetAttribute("generator", "ADMACOSXScanner");
            }
            else
            {
                headerElem.SetAttribute("generator", "ADLinuxScanner");
            }
            headerElem.SetAttribute("version", drariraFunc.SCANNER_VERSION);
            headerElem.SetAttribute("XMLTYPE", "ONEXML");
            headerElem.SetAttribute("time", drariraFunc.getCorrectDate());
            headerElem.SetAttribute("SAVEDXML", "0");
        }

        /// <summary>
        /// Converts the lshw XML at full_path into the output document and saves it under a name
        /// from GetXMLName. The root element XML carries the header attributes and one child
        /// container per section, appended in a fixed order. Each builder catches its own errors,
        /// so a failing builder leaves only its container empty or partial. Exceptions outside the
        /// builders (loading, the firmware file name, ParseFWFile) end the method before a name is
        /// chosen, and it returns "".
        /// </summary>
        public string ParseLSHW(string full_path)
        {
            string ret = ""; //Name der geparsten XML-Datei
            try
            {
                XmlDocument lshwDoc = new XmlDocument();
                // Load throws for a missing or malformed file; the catch then logs it and the
                // method returns "" without saving anything.
                lshwDoc.Load(full_path);

                XmlDocument xmlDC = new XmlDocument();

                // The root element receives the header attributes before it is appended, and every
                // section container below is appended to it, not to the document.
                XmlElement headerElem = xmlDC.CreateElement("XML");
                CreateXMLHeader(ref headerElem);
                xmlDC.AppendChild(headerElem);

                drariraFunc.write2log("  Running <BOARDS> Scan ...", 0);
                XmlElement resElem = xmlDC.CreateElement("BASE_BOARDS");
                // resElem is reused for each section: created, filled by the builder, then
                // appended to the root. The same three steps repeat for each section below, so the
                // order of these blocks is the order of the sections in the output.
                _getBOARDS(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <CDROMS> Scan ...", 0);
                resElem = xmlDC.CreateElement("CDROMS");
                _getCDROMS(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <CPUS> Scan ...", 0);
                resElem = xmlDC.CreateElement("CPUS");
                _getCPUS(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <HDDS> Scan ...", 0);
                resElem = xmlDC.CreateElement("HDDS");
                _getHDDS(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <MEMORIES> Scan ...", 0);
                resElem = xmlDC.CreateElement("PHYSICAL_MEMORIES");
                // The PHYSICAL_MEMORIES container receives one element per memory bank found under
                // the lshw memory nodes.
                _getRAM(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <BIOS> Scan ...", 0);
                resElem = xmlDC.CreateElement("BIOSES");
                _getBIOS(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <VIDEO> Scan ...", 0);
                resElem = xmlDC.CreateElement("VIDEO_CONTROLLERS");
                _getVIDEO(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <SOUNDS> Scan ...", 0);
                resElem = xmlDC.CreateElement("SOUNDS");
                _getSOUND(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <USBCONTROLLERS> Scan ...", 0);
                resElem = xmlDC.CreateElement("USBCONTROLLERS");
                _getUSBControllers(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <LOGICALDISKS> Scan ...", 0);
                resElem = xmlDC.CreateElement("LOGICALDISKS");
                // Logical disks are the lshw volume nodes, extended with free space from df and,
                // in IGEL mode, sizes from fdisk.
                _getVOLUMES(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <NACSNWCARD> Scan ...", 0);
                resElem = xmlDC.CreateElement("NACSNWCARD");
                // NACSNWCARD and the NACS section below are both built from the lshw network
                // nodes: this one describes the adapters as hardware, NACS their IP configuration.
                _getNICS(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <C_SYSTEMS> Scan ...", 0);
                resElem = xmlDC.CreateElement("C_SYSTEMS");
                _getCSYSTEMS(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <CS_PRODUCTS> Scan ...", 0);
                resElem = xmlDC.CreateElement("CS_PRODUCTS");
                _getCSPRODUCTS(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                /* NACS */
                drariraFunc.write2log("  Running <NACS> Scan ...", 0);
                resElem = xmlDC.CreateElement("NACS");
                // _getNACS also receives the root element so it can set the header ip attribute
                // from the first adapter address when no client IP is configured.
                _getNACS(ref lshwDoc, ref resElem, ref xmlDC, ref headerElem);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <MOTH_DEVICES> Scan ...", 0);
                resElem = xmlDC.CreateElement("MOTH_DEVICES");
                _getMOTHDEV(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <PHYSICAL_MEMORIEARRAYS> Scan ...", 0);
                resElem = xmlDC.CreateElement("PHYSICAL_MEMORIEARRAYS");
                // Counts the same memory banks that the PHYSICAL_MEMORIES section lists one by
                // one.
                _getMEMARRAYS(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <SMBIOSES> Scan ...", 0);
                resElem = xmlDC.CreateElement("SMBIOSES");
                _getSMBIOSES(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <CHASSISES> Scan ...", 0);
                resElem = xmlDC.CreateElement("CHASSISES");
                _getCHASSIS(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);
                
                drariraFunc.write2log("  Running <IDECONTROLLERS> Scan ...", 0);
                resElem = xmlDC.CreateElement("IDECONTROLLERS");
                _getIDECONTR(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                drariraFunc.write2log("  Running <SCSICONTROLLERS> Scan ...", 0);
                resElem = xmlDC.CreateElement("SCSICONTROLLERS");
                _getSCSICONTR(ref lshwDoc, ref resElem, ref xmlDC);
                headerElem.AppendChild(resElem);

                // The HW_MONITORS container is always present in the output; only IGEL_SCAN_MODE 1
                // fills it from the monitor-info file.
                if (drariraFunc.IGEL_SCAN_MODE == 1)
                {
                    drariraFunc.write2log("  Running <HW_MONITORS> Scan ...", 0);
                    resElem = xmlDC.CreateElement("HW_MONITORS");
                    _getMONITORS(ref lshwDoc, ref resElem, ref xmlDC);
                    headerElem.AppendChild(resElem);
                }
                else
                {
                    resElem = xmlDC.CreateElement("HW_MONITORS");
                    //_getMONITORS (also automatisch auch MONITORS) füllt nur für IGEL
                    headerElem.AppendChild(resElem);
                }

                /* Software */
                string osInstDate = "";
                // Name and version pairs from the firmware release notes, filled by ParseFWFile.
                // It stays empty when /etc/firmware or the notes file is missing, and the version
                // lookups in the two IGEL builders then add nothing.
                List<Hashtable> FWInfosList = new List<Hashtable>();
                if (drariraFunc.IGEL_SCAN_MODE == 1)
                {
                    // The firmware version string is read from /etc/firmware; without that file no
                    // notes file name can be formed and FWInfosList stays empty.
                    if (File.Exists("/etc/firmware"))
                    {
                        string hFWFile = drariraFunc.RunCmd("cat","/etc/firmware",true);
                        string[] hFWFile_ = (hFWFile.Trim()).Split(new Char[] { '.' });
                        string t2 = "lx_"+hFWFile_[0]+"."+hFWFile_[1]+"."+hFWFile_[2]+".txt";
                        string t = drariraFunc.PATH2IGELFW + "/" + t2;
                        // When the notes file is missing only a warning is logged; products and
                        // features then get no versions from the notes.
                        if (File.Exists(t))
                        {
                            drariraFunc.write2log("  Reading firmware release notes file for version <"+hFWFile.Trim()+"> ...", 3);
                            // ParseFWFile has no catch of its own, so a read error there also ends
                            // ParseLSHW through its catch and the method returns "".
                            FWInfosList = ParseFWFile(t);
                        }
                        else
                        {
                            drariraFunc.write2log("WARN: FW Release File <" + t2 + "> ist auf Ihrem System nicht vorhanden!", 3);
                        }
                    }

                    drariraFunc.write2log("  Running <PRODUCTS> Scan für IGEL ...", 0);
                    resElem = xmlDC.CreateElement("PRODUCTS");
                    // In IGEL mode the returned install date is "(unknown)" after a completed run,
                    // or "" after an error; it is passed on to _getOS.
                    osInstDate = _getIGELSOFTWARE(ref lshwDoc, ref resElem, ref xmlDC,ref FWInfosList);
                    headerElem.AppendChild(resElem);

                    drariraFunc.write2log("  Running <SW_IGEL_FEATURES> Scan für IGEL ...", 0);
                    resElem = xmlDC.CreateElement("SW_IGEL_FEATURES");
                    // Features are matched against the same FWInfosList as the products above.
                    _getIGELFEATURES(ref lshwDoc, ref resElem, ref xmlDC, ref FWInfosList);
                    headerElem.AppendChild(resElem);
                }
                else
                {
                    drariraFunc.write2log("  Running <PRODUCTS> Scan ...", 0);
                    resElem = xmlDC.CreateElement("PRODUCTS");
                    // _getSOFTWARE returns the earliest package install time when rpm was used,
                    // "(unknown)" for dpkg, or "" after an error; the value becomes the OS
                    // InstallDate.
                    osInstDate = _getSOFTWARE(ref lshwDoc, ref resElem, ref xmlDC);
                    headerElem.AppendChild(resElem);
                }

                drariraFunc.write2log("  Running <OS> Scan ...", 0);
                resElem = xmlDC.CreateElement("OS");
                // _getOS runs after the software scan because it needs osInstDate from it.
                _getOS(ref lshwDoc, ref resElem, ref xmlDC, osInstDate);
                headerElem.AppendChild(resElem);

                // The remaining containers are appended empty, so the output always carries the
                // full set of section elements even where this scanner collects no data.
                resElem = xmlDC.CreateElement("KEYBS");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("MONITORS");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("POINTINGDEVICES");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("SERIALPORTS");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("PARALLELPORTS");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("TAPEDRIVES");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("SW_FEATURES");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("NET_CONNECTIONS");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("SHARES");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("IDECONTROLLERSDEVICE");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("SCSICONTROLLERSDEVICE");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("USBCONTROLLERSDEVICE");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("USBDEVICES");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("PRINTERS");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("LOCALINFO");
                headerElem.AppendChild(resElem);

                resElem = xmlDC.CreateElement("OFFICE");
                headerElem.AppendChild(resElem);


                // The name is chosen only after all sections are built, and Save overwrites an
                // existing file at that path. ret already holds the name when Save runs, so if
                // Save throws, the caller still receives the name although the file at that path
                // may be missing.
                ret = drariraFunc.GetXMLName();
                xmlDC.Save(ret);
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <ParseLSHW>:" + ex.Message, 1);
            }
            return ret;
        }

        /// <summary>
        /// Fills one OS element from a table of OS details. getOSDetails is always called first;
        /// with IGEL_SCAN_MODE 1 its table is replaced by getIGELOSDetails and the extra firmware
        /// attributes are written. Each attribute is set only when its key exists, because either
        /// table can stop part way after an internal error. The directory attributes are fixed to
        /// "/" on every system.
        /// </summary>
        private void _getOS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC, string osInstDate)
        {
            try{
                XmlElement resElem = xmlDC.CreateElement("OS");
                Hashtable osinfovalues = getOSDetails();
                if (drariraFunc.IGEL_SCAN_MODE == 1)
                {
                    osinfovalues = getIGELOSDetails();
                    // These firmware keys exist only in the IGEL table; the attributes from here
                    // down are common to both tables.
                    if (osinfovalues.ContainsKey("OS_FW_TYPE")) resElem.SetAttribute("OS_FW_TYPE", osinfovalues["OS_FW_TYPE"].ToString());
                    if (osinfovalues.ContainsKey("OS_FW_SUBTYPE")) resElem.SetAttribute("OS_FW_SUBTYPE", osinfovalues["OS_FW_SUBTYPE"].ToString());
                    if (osinfovalues.ContainsKey("OS_FW_VERSION")) resElem.SetAttribute("OS_FW_VERSION", osinfovalues["OS_FW_VERSION"].ToString());
                    if (osinfovalues.ContainsKey("OS_FW_DESCRIPTION")) resElem.SetAttribute("OS_FW_DESCRIPTION", osinfovalues["OS_FW_DESCRIPTION"].ToString());
                    if (osinfovalues.ContainsKey("OS_FW_RELEASEDATE")) resElem.SetAttribute("OS_FW_RELEASEDATE", osinfovalues["OS_FW_RELEASEDATE"].ToString());
                    if (osinfovalues.ContainsKey("OS_FIRMWARE")) resElem.SetAttribute("OS_FIRMWARE", osinfovalues["OS_FIRMWARE"].ToString());
                    if (osinfovalues.ContainsKey("OS_PRODUCTID")) resElem.SetAttribute("OS_PRODUCTID", osinfovalues["OS_PRODUCTID"].ToString());
                }
                // The OS description goes into CSDVersion, while the Description attribute
                // receives OS_NAME.
                if (osinfovalues.ContainsKey("OS_DESCR")) resElem.SetAttribute("CSDVersion", osinfovalues["OS_DESCR"].ToString());
                if (osinfovalues.ContainsKey("OS_CAPTION"))
                {
                    resElem.SetAttribute("Caption", osinfovalues["OS_CAPTION"].ToString());
                }
                else if (osinfovalues.ContainsKey("OS_NAME") && (osinfovalues.ContainsKey("K_NAME")) && (osinfovalues.ContainsKey("OS_VERSION")))
                {
                    // Caption prefers OS_CAPTION, which is set only when /etc/redhat-release
                    // exists. Otherwise it joins three keys when all exist: OS_NAME "Name", K_NAME
                    // "Linux" and OS_VERSION "1.0" give "Name Linux 1.0". Without all three, no
                    // Caption is written.
                    resElem.SetAttribute("Caption", osinfovalues["OS_NAME"].ToString() + " " + osinfovalues["K_NAME"].ToString() + " " + osinfovalues["OS_VERSION"].ToString());
                }
                if (osinfovalues.ContainsKey("OS_NAME")) resElem.SetAttribute("Description", osinfovalues["OS_NAME"].ToString());
                // Name joins OS_NAME and K_NAME only, without the version.
                if (osinfovalues.ContainsKey("OS_NAME") && osinfovalues.ContainsKey("K_NAME")) resElem.SetAttribute("Name", osinfovalues["OS_NAME"].ToString() + " " + osinfovalues["K_NAME"].ToString());
                if (osinfovalues.ContainsKey("OS_VERSION")) resElem.SetAttribute("Version", osinfovalues["OS_VERSION"].ToString());
                if (osinfovalues.ContainsKey("OS_TYPE")) resElem.SetAttribute("os_type", osinfovalues["OS_TYPE"].ToString());
                if (osinfovalues.ContainsKey("OS_SP")) resElem.SetAttribute("os_patchlevel", osinfovalues["OS_SP"].ToString());
                if (osinfovalues.ContainsKey("OS_MANUF")) resElem.SetAttribute("Manufacturer", osinfovalues["OS_MANUF"].ToString());
                // K_RELEASE, the output of uname -r, fills both kernel_release and BuildNumber.
                if (osinfovalues.ContainsKey("K_RELEASE")) resElem.SetAttribute("kernel_release", osinfovalues["K_RELEASE"].ToString());
                if (osinfovalues.ContainsKey("K_RELEASE")) resElem.SetAttribute("BuildNumber", osinfovalues["K_RELEASE"].ToString());
                if (osinfovalues.ContainsKey("K_VERSION")) resElem.SetAttribute("kernel_version", osinfovalues["K_VERSION"].ToString());
                if (osinfovalues.ContainsKey("K_PROC_TYPE")) resElem.SetAttribute("processor_type", osinfovalues["K_PROC_TYPE"].ToString());
                if (osinfovalues.ContainsKey("K_HW_PLATFORM")) resElem.SetAttribute("hardware_platform", osinfovalues["K_HW_PLATFORM"].ToString());
                if (osinfovalues.ContainsKey("HOST_ID")) resElem.SetAttribute("host_id", osinfovalues["HOST_ID"].ToString());
                if (osinfovalues.ContainsKey("LastBootUpTime")) resElem.SetAttribute("LastBootUpTime", osinfovalues["LastBootUpTime"].ToString());
                // osInstDate may be "" or "(unknown)"; it is written as given, without checks.
                resElem.SetAttribute("InstallDate", osInstDate);

                // These three attributes are fixed to "/" on every system; nothing is looked up
                // for them.
                resElem.SetAttribute("WindowsDirectory", "/");
                resElem.SetAttribute("SystemDirectory", "/");
                resElem.SetAttribute("SystemDrive", "/");

                mainElement.AppendChild(resElem);
            }catch(Exception ex){
                drariraFunc.write2log("ERROR in <_getOS>:" + ex.Message, 1);
            }
        }//_getOS

        /// <summary>
        /// Collects OS facts for IGEL_SCAN_MODE into a table with the keys of getOSDetails plus
        /// OS_FW_*, OS_FIRMWARE and OS_PRODUCTID. Sources are read in this order: /etc/lsb-release,
        /// /etc/firmware, /etc/productid, the [INFO] section of /etc/firmware.inf, uname, hostid
        /// and /proc/uptime. Hashtable.Add throws on a repeated key, and the catch then returns
        /// what was added so far, so a repeated key in [INFO] drops the kernel and uptime entries.
        /// </summary>
        private Hashtable getIGELOSDetails()
        {
            Hashtable osinfo = new Hashtable();
            try
            {               
                string s;
                if (File.Exists("/etc/lsb-release"))
                {
                    string lCnt = drariraFunc.RunCmd("cat", "/etc/lsb-release",true);
                    // GetLSBRelease4IGEL must return a distributor key, since its value decides
                    // whether the lsb fields are copied; a missing key throws into the catch.
                    // Double quotes are stripped from every copied value.
                    Hashtable lst=drariraFunc.GetLSBRelease4IGEL(lCnt);
                    if (lst["distributor"].ToString() != "")
                    {

                        osinfo.Add("OS_DESCR", lst["description"].ToString().Replace("\"",""));
                        osinfo.Add("OS_MANUF", lst["distributor"].ToString().Replace("\"", "")); //distributor - here: IGEL
                        osinfo.Add("OS_CODENAME", lst["codename"].ToString().Replace("\"", "")); //codename - here: IGEL
                        osinfo.Add("OS_SP", "");
                        osinfo.Add("OS_NAME", lst["codename"].ToString().Replace("\"",""));
                        osinfo.Add("OS_VERSION", lst["release"].ToString().Replace("\"", ""));
                    }
                }

                if (File.Exists("/etc/firmware"))
                {
                    string lCnt = drariraFunc.RunCmd("cat", "/etc/firmware", true);
                    // The firmware string is trimmed here; the getOSDetails branch for the same
                    // file stores it untrimmed.
                    osinfo.Add("OS_FIRMWARE", lCnt.Trim());
                }
                if (File.Exists("/etc/productid"))
                {
                    string lCnt = drariraFunc.RunCmd("cat", "/etc/productid", true);
                    osinfo.Add("OS_PRODUCTID", lCnt.Trim());
                }

                s = "/etc/firmware.inf";
                if (File.Exists(s))
                {
                    String[] lAr=System.IO.File.ReadAllLines(s);
                    char splitChar='=';
                    // Only lines between the [INFO] header and the next [PART] header are read:
                    // [INFO] turns parsing on, and the first [PART] leaves the loop. Each line is
                    // split at '=', and only the six known keys are copied, e.g. version="x"
                    // becomes OS_FW_VERSION with value x. Lines before [INFO] and unknown keys are
                    // ignored.
                    bool ParseSystem = false;
                    foreach(string lLine in lAr)
                    {
                        if( lLine.StartsWith("[INFO]") )
                        {
                            ParseSystem = true;
                            continue;
                        }
                        else if( ParseSystem && (! lLine.StartsWith("[PART]")) ) 
                        {
                            // The value is the text between the first and the second '=', so a
                            // value containing '=' is cut there. A known key on a line without '='
                            // throws IndexOutOfRange into the catch.
                            string[] lAr2 = lLine.Split(splitChar);
                            switch (lAr2[0])
                            {
                                case "type":
                                    osinfo.Add("OS_FW_TYPE", lAr2[1].Replace("\"", ""));
                                    break;
                                case "subtype":
                                    osinfo.Add("OS_FW_SUBTYPE", lAr2[1].Replace("\"", ""));
                                    break;
                                case "version":
                                    osinfo.Add("OS_FW_VERSION", lAr2[1].Replace("\"", ""));
                                    break;
                                case "product":
                                    osinfo.Add("OS_FW_PRODUCT", lAr2[1].Replace("\"", ""));
                                    break;
                                case "description":
                                    osinfo.Add("OS_FW_DESCRIPTION", lAr2[1].Replace("\"", ""));
                                    break;
                                case "releasedate":
                                    osinfo.Add("OS_FW_RELEASEDATE", lAr2[1].Replace("\"", ""));
                                    break;
                            }
                        }
                        if (lLine.StartsWith("[PART]"))
                        {
                            ParseSystem = false;
                            break;
                        }
                    }
                }

                // These run after the file sources; if anything above threw, none of the uname,
                // hostid or uptime keys is added.
                osinfo.Add("K_NAME", drariraFunc.RunCmd("uname", "-s"));
                osinfo.Add("K_RELEASE", drariraFunc.RunCmd("uname", "-r"));
                osinfo.Add("K_VERSION", drariraFunc.RunCmd("uname", "-v"));
                osinfo.Add("K_PROC_TYPE", drariraFunc.RunCmd("uname", "-p"));
                osinfo.Add("K_HW_PLATFORM", drariraFunc.RunCmd("uname", "-i"));
                osinfo.Add("OS_TYPE", drariraFunc.RunCmd("uname", "-o"));
                // hostid runs without arguments; its output is stored as returned by RunCmd.
                osinfo.Add("HOST_ID", drariraFunc.RunCmd("hostid"));

                // get uptime
                if (File.Exists("/proc/uptime"))
                {
                    string cmdOP = drariraFunc.RunCmd("cat", "/proc/uptime");
                    // /proc/uptime starts with the seconds since boot, and the part after the dot
                    // is dropped. Example: "12345.67 54321.00" gives "12345", and the boot time is
                    // now minus 12345 seconds.
                    string this_up = cmdOP.Split(' ')[0].Split('.')[0];
                    // "HH" is the 24-hour clock. Example: 14:05:09 on 3 Jan 2024 becomes
                    // "20240103140509".
                    string lformat = "yyyyMMddHHmmss";
                    DateTime dtLastBoot = DateTime.Now.AddSeconds(-Convert.ToDouble(this_up));
                    osinfo.Add("LastBootUpTime", dtLastBoot.ToString(lformat));
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <getIGELOSDetails>:" + ex.Message, 1);
            }

            return osinfo;
        }

        /// <summary>
        /// Identifies the distribution by checking files in a fixed order: /etc/SuSE-release,
        /// /etc/redhat-release (with a mandriva-release fallback inside), /usr/bin/lsb_release,
        /// /etc/lsb-release together with /proc/igel, and finally /etc/issue with debian_version,
        /// mandriva-release or a generic issue parse. The first existing file decides. Kernel data,
        /// hostid and boot time are added afterwards. Any exception, such as a Substring with index
        /// -1 or a repeated key, ends the method through the catch, which returns the entries added
        /// so far.
        /// </summary>
        private Hashtable getOSDetails()
        {
            Hashtable osinfo = new Hashtable();
            try
            {
                string s = "";
                if (File.Exists("/etc/SuSE-release"))
                {
                    ArrayList a = drariraFunc.ReadFile("/etc/SuSE-release", "1");
                    string version = "";
                    string patchlevel = "";
                    string codename = "";
                    bool first = true;
                    // The first non-empty line becomes the description. The fixed Substring
                    // offsets assume "KEY = value" spacing: "VERSION = " is 10 characters,
                    // "PATCHLEVEL = " 13, and offset 10 for "CODENAME = " leaves one space that
                    // Trim removes. A matching line shorter than its offset throws into the catch.
                    foreach (string line in a)
                    {
                        if (line.Trim() != "")
                        {
                            if (first)
                            {
                                s = line.Trim();
                                first = false;
                            }
                            if (line.StartsWith("VERSION"))
                            {
                                version = line.Substring(10).Trim();
                            }
                            if (line.StartsWith("PATCHLEVEL"))
                            {
                                patchlevel = line.Substring(13).Trim();
                            }
                            if (line.StartsWith("CODENAME"))
                            {
                                codename = line.Substring(10).Trim();
                                // The codename is appended to the description only when it is not
                                // already part of it.
                                if (s.IndexOf(codename) < 0) s = s + " " + codename;
                            }
                        }
                    }
                    osinfo.Add("OS_DESCR", s);
                    osinfo.Add("OS_MANUF", "Novell");
                    osinfo.Add("OS_VERSION", version);
                    osinfo.Add("OS_SP", patchlevel);
                    osinfo.Add("OS_CODENAME", codename);

                    // OS_NAME is the description up to the first space followed by digits: "Name
                    // Words 11 (arch)" gives "Name Words". Without such a match m.Index is 0, and
                    // OS_NAME is empty.
                    Regex r = new Regex(" \\d+");
                    Match m = r.Match(s);
                    osinfo.Add("OS_NAME", s.Substring(0, m.Index));
                }
                else if (File.Exists("/etc/redhat-release"))
                {
                    s = drariraFunc.ReadFile("/etc/redhat-release");
                    // OS_CAPTION is set whenever this file exists, so _getOS uses it as Caption
                    // even when the pattern below does not match.
                    osinfo.Add("OS_CAPTION", s.Trim());

                    // Expects "<text> release <number> (<word>)": "Name Linux release 7.9 (Word)"
                    // gives group 1 "Name Linux", group 2 "7.9" and group 3 "Word". OS_NAME takes
                    // group 3, and OS_SP takes the part after the first dot of the version, here
                    // "9"; a version without a dot gives an empty OS_SP.
                    Regex r = new Regex("^(.*) release (\\d+\\.*\\d*) \\((\\w+)\\)$");
                    Match m = r.Match(s);
                    if (m.Success)
                    {
                         osinfo.Add("OS_NAME", m.Groups[3].Value);

                        string relhead = m.Groups[1].Value;
                        // A head starting with "Red" gets the fixed manufacturer RedHat; otherwise
                        // the first word of the head is used, e.g. "Other Linux" gives "Other".
                        if (relhead.StartsWith("Red"))
                        {
                            osinfo.Add("OS_MANUF", "RedHat");
                        }
                        else
                        {
                            Regex r2 = new Regex("^(\\w+)\\s*");
                            Match m2 = r2.Match(relhead);
                            if (m2.Success)
                            {
                                 osinfo.Add("OS_MANUF", m2.Groups[1].Value);
                            }
                            else
                            {
                                 osinfo.Add("OS_MANUF", "(unknown RedHat)");
                            }
                        }

                        string version = m.Groups[2].Value;
                         osinfo.Add("OS_VERSION", version);
                        if (version.Contains("."))
                        {
                             osinfo.Add("OS_SP", version.Substring(version.IndexOf('.') + 1));
                        }
                        else
                        {
                             osinfo.Add("OS_SP", "");
                        }
                    }
                    else if (File.Exists("/etc/mandriva-release"))
                    {
                        // Reached only when redhat-release exists but did not match the pattern
                        // above. This pattern allows trailing text after the parenthesised word,
                        // and "Linux" is removed from the name before it is trimmed.
                        s = drariraFunc.ReadFile("/etc/mandriva-release");

                        Regex r2 = new Regex("^(.*) release (\\d+\\.*\\d*)\\s\\((\\w+)\\).*$");
                        Match m2 = r2.Match(s);
                        if (m2.Success)
                        {
                             osinfo.Add("OS_NAME", m2.Groups[1].Value.Replace("Linux", "").Trim());
                             osinfo.Add("OS_CODENAME", m2.Groups[3].Value);
                             osinfo.Add("OS_MANUF", "Mandriva");
                            string version = m2.Groups[2].Value;
                             osinfo.Add("OS_VERSION", version);
                            if (version.Contains("."))
                            {
                                 osinfo.Add("OS_SP", version.Substring(version.IndexOf('.') + 1));
                            }
                            else
                            {
                                 osinfo.Add("OS_SP", "");
                            }
                        }
                        else
                        {
                             osinfo.Add("OS_DESCR", s);
                             osinfo.Add("OS_MANUF", "Mandriva");
                             osinfo.Add("OS_SP", "");
                             osinfo.Add("OS_CODENAME", "");
                            // Fallback split: the text before "release" is the name, and pos + 8
                            // skips the seven letters of "release" plus the following space. If
                            // "release" is absent, pos is -1 and Substring throws into the catch.
                            int pos = s.IndexOf("release");
                             osinfo.Add("OS_NAME", s.Substring(0, pos).Trim());
                             osinfo.Add("OS_VERSION", s.Substring(pos + 8).Trim());
                        }
                    }
                    else
                    {
                         osinfo.Add("OS_DESCR", s);
                         osinfo.Add("OS_MANUF", "RedHat");
                         osinfo.Add("OS_SP", "");
                        // Same split as the mandriva fallback, with the manufacturer fixed to
                        // RedHat and no codename key.
                        int pos = s.IndexOf("release");
                         osinfo.Add("OS_NAME", s.Substring(0, pos).Trim());
                         osinfo.Add("OS_VERSION", s.Substring(pos + 8).Trim());
                    }
                }
                else if (File.Exists("/usr/bin/lsb_release"))
                {
                    // The output of lsb_release -a is parsed by GetLSBRelease; an empty
                    // distributor leaves every distribution key unset. Values are stored as
                    // returned, not converted to strings. OS_NAME joins distributor and codename,
                    // and a missing one counts as empty text through ?..
                    string lCnt = drariraFunc.RunCmd("/usr/bin/lsb_release", "-a",true);
                    Hashtable lst=drariraFunc.GetLSBRelease(lCnt);
                    if (lst["distributor"].ToString() != "")
                    {
                        osinfo.Add("OS_DESCR", lst["description"]);
                        osinfo.Add("OS_MANUF", lst["distributor"]);
                        osinfo.Add("OS_CODENAME", lst["codename"]);
                        osinfo.Add("OS_SP", "");
                        osinfo.Add("OS_NAME", lst["distributor"]?.ToString()+" "+lst["codename"]?.ToString());
                        osinfo.Add("OS_VERSION", lst["release"]);
                    }
                }//if lsb_release
                else if( File.Exists("/etc/lsb-release") && Directory.Exists("/proc/igel") )
                {
                    string lCnt = drariraFunc.RunCmd("cat", "/etc/lsb-release", true);
                    // Same lsb parsing as in getIGELOSDetails, chosen only when /proc/igel also
                    // exists, so an lsb-release file alone leads to the /etc/issue branch below.
                    Hashtable lst = drariraFunc.GetLSBRelease4IGEL(lCnt);
                    if (lst["distributor"].ToString() != "")
                    {
                        osinfo.Add("OS_DESCR", lst["description"].ToString().Replace("\"", ""));
                        osinfo.Add("OS_MANUF", lst["distributor"].ToString().Replace("\"", "")); //distributor - here: IGEL
                        osinfo.Add("OS_CODENAME", lst["codename"].ToString().Replace("\"", "")); //codename - here: IGEL
                        osinfo.Add("OS_SP", "");
                        osinfo.Add("OS_NAME", lst["codename"].ToString().Replace("\"", ""));
                        osinfo.Add("OS_VERSION", lst["release"].ToString().Replace("\"", ""));
                    }

                    if (File.Exists("/etc/firmware"))
                    {
                        string lCnt2 = drariraFunc.RunCmd("cat", "/etc/firmware", true);
                        // Unlike getIGELOSDetails, the firmware and product id texts are stored
                        // here without trimming.
                        osinfo.Add("OS_FIRMWARE", lCnt2);
                    }
                    if (File.Exists("/etc/productid"))
                    {
                        string lCnt2 = drariraFunc.RunCmd("cat", "/etc/productid", true);
                        osinfo.Add("OS_PRODUCTID", lCnt2);
                    }

                    s = "/etc/firmware.inf";
                    if (File.Exists(s))
                    {
                        String[] lAr = System.IO.File.ReadAllLines(s);
                        char splitChar = '=';
                        bool ParseSystem = false;
                        // Same [INFO] section parse as in getIGELOSDetails: six known keys between
                        // [INFO] and the first [PART], each split at '=' with quotes removed.
                        foreach (string lLine in lAr)
                        {
                            if (lLine.StartsWith("[INFO]"))
                            {
                                ParseSystem = true;
                                continue;
                            }
                            else if (ParseSystem && (!lLine.StartsWith("[PART]")))
                            {
                                string[] lAr2 = lLine.Split(splitChar);
                                switch (lAr2[0])
                                {
                                    case "type":
                                        osinfo.Add("OS_FW_TYPE", lAr2[1].Replace("\"", ""));
                                        break;
                                    case "subtype":
                                        osinfo.Add("OS_FW_SUBTYPE", lAr2[1].Replace("\"", ""));
                                        break;
                                    case "version":
                                        osinfo.Add("OS_FW_VERSION", lAr2[1].Replace("\"", ""));
                                        break;
                                    case "product":
                                        osinfo.Add("OS_FW_PRODUCT", lAr2[1].Replace("\"", ""));
                                        break;
                                    case "description":
                                        osinfo.Add("OS_FW_DESCRIPTION", lAr2[1].Replace("\"", ""));
                                        break;
                                    case "releasedate":
                                        osinfo.Add("OS_FW_RELEASEDATE", lAr2[1].Replace("\"", ""));
                                        break;
                                }
                            }
                            if (lLine.StartsWith("[PART]"))
                            {
                                ParseSystem = false;
                                break;
                            }
                        }
                    }
                }//IGEL
                else
                {
                    // /etc/issue is read first so the debian_version test can look for "Ubuntu" in
                    // it; the generic parse further down reads its own source again.
                    if (File.Exists("/etc/issue"))
                    {
                        s = drariraFunc.ReadFile("/etc/issue");
                        
                    }
                    if (File.Exists("/etc/debian_version"))
                    {
                        // With debian_version present, "Ubuntu" in /etc/issue selects lsb_release.
                        // An empty distributor from it falls back to fixed placeholder values, so
                        // every key still exists.
                        if (s.Contains("Ubuntu"))
                        {
                            //use lsb_release
                            string lCnt = drariraFunc.RunCmd("/usr/bin/lsb_release", "-a", true);
                            Hashtable lst = drariraFunc.GetLSBRelease(lCnt);
                            if (lst["distributor"].ToString() != "")
                            {
                                osinfo.Add("OS_DESCR", lst["description"]);
                                osinfo.Add("OS_MANUF", "Ubuntu");
                                osinfo.Add("OS_CODENAME", lst["codename"]);
                                osinfo.Add("OS_SP", "");
                                osinfo.Add("OS_NAME", lst["distributor"]?.ToString() + " " + lst["codename"]?.ToString());
                                osinfo.Add("OS_VERSION", lst["release"]);
                            }else{
                                osinfo.Add("OS_DESCR", "Ubuntu Linux");
                                osinfo.Add("OS_MANUF", "Ubuntu");
                                osinfo.Add("OS_CODENAME", "(unknown)");
                                osinfo.Add("OS_SP", "");
                                osinfo.Add("OS_NAME", "(unknown Ubuntu)");
                                osinfo.Add("OS_VERSION", "(unknown)");
                            }
                        }
                        else
                        {
                            //debian
                            s = drariraFunc.ReadFile("/etc/debian_version");
                            osinfo.Add("OS_VERSION", s);
                            osinfo.Add("OS_MANUF", "Debian");
                            osinfo.Add("OS_SP", "");
                            // The major version is the text before the first dot: "7.5" gives "7",
                            // which the switch maps to a codename, and unknown majors get
                            // "(unknown Debian)". A version without a dot makes IndexOf return -1
                            // and Substring throw into the catch.
                            string first = s.Substring(0, s.IndexOf('.'));
                            switch (first)
                            {
                                case "4":
                                    osinfo.Add("OS_NAME", "Etch");
                                    osinfo.Add("OS_DESCR", "Debian Etch " + s);
                                    break;
                                case "5":
                                    osinfo.Add("OS_NAME", "Lenny");
                                    osinfo.Add("OS_DESCR", "Debian Lenny " + s);
                                    break;
                                case "6":
                                    osinfo.Add("OS_NAME", "Squeeze");
                                    osinfo.Add("OS_DESCR", "Debian Squeeze " + s);
                                    break;
                                case "7":
                                    osinfo.Add("OS_NAME", "Wheezy");
                                    osinfo.Add("OS_DESCR", "Debian Wheezy " + s);
                                    break;
                                case "8":
                                    osinfo.Add("OS_NAME", "Jessie");
                                    osinfo.Add("OS_DESCR", "Debian Jessie " + s);
                                    break;
                                default:
                                    osinfo.Add("OS_NAME", "(unknown Debian)");
                                    osinfo.Add("OS_DESCR", "Debian " + s);
                                    break;
                            }
                        }
                    }
                    else if (File.Exists("/etc/mandriva-release"))
                    {
                        // Same pattern as the mandriva branch inside the redhat block, except that
                        // "Linux" is kept in OS_NAME here.
                        s = drariraFunc.ReadFile("/etc/mandriva-release");

                        Regex r2 = new Regex("^(.*) release (\\d+\\.*\\d*)\\s\\((\\w+)\\).*$");
                        Match m2 = r2.Match(s);
                        if (m2.Success)
                        {
                            osinfo.Add("OS_NAME", m2.Groups[1].Value);
                            osinfo.Add("OS_CODENAME", m2.Groups[3].Value);
                            osinfo.Add("OS_MANUF", "Mandriva");
                            string version = m2.Groups[2].Value;
                            osinfo.Add("OS_VERSION", version);
                            if (version.Contains("."))
                            {
                                osinfo.Add("OS_SP", version.Substring(version.IndexOf('.') + 1));
                            }
                            else
                            {
                                osinfo.Add("OS_SP", "");
                            }
                        }
                        else
                        {
                            osinfo.Add("OS_DESCR", s);
                            osinfo.Add("OS_MANUF", "Mandriva");
                            osinfo.Add("OS_SP", "");
                            osinfo.Add("OS_CODENAME", "");
                            int pos1 = s.IndexOf("release");
                            osinfo.Add("OS_NAME", s.Substring(0, pos1).Trim());
                            osinfo.Add("OS_VERSION", s.Substring(pos1 + 8).Trim());
                        }
                    }
                    else
                    {
                        // /etc/.issue takes precedence over /etc/issue; s keeps the /etc/issue
                        // text from above when neither read happens.
                        if (File.Exists("/etc/.issue"))
                        {
                            s = drariraFunc.ReadFile("/etc/.issue");
                        }
                        else if (File.Exists("/etc/issue"))
                        {
                            s = drariraFunc.ReadFile("/etc/issue");
                        }
                        if (s != "")
                        {
                            // Cuts the text at the first " -": "Welcome to Name 1.0 - more"
                            // becomes "Welcome to Name 1.0".
                            int dashPos = s.IndexOf(" -");
                            if (dashPos >= 0) s = s.Substring(0, dashPos);
                        }

                         osinfo.Add("OS_DESCR", s);
                         osinfo.Add("OS_MANUF", getOsManuf(s));
                         osinfo.Add("OS_SP", "");
                        // Lower-cased and without "welcome to ", the last word is the version and
                        // the first word, upper-cased, is the name: "name 1.0" gives OS_VERSION
                        // "1.0" and OS_NAME "NAME". Text without a space, empty text included,
                        // makes IndexOf return -1, and the Substring throws into the catch.
                        string tmp = s.ToLower().Replace("welcome to ", "");
                         osinfo.Add("OS_VERSION", tmp.Substring(tmp.LastIndexOf(" ") + 1));
                         osinfo.Add("OS_NAME", tmp.Substring(0, tmp.IndexOf(" ")).ToUpper());
                    }
                }

                 // Added after every distribution branch; an exception above skips all of them.
                 osinfo.Add("K_NAME", drariraFunc.RunCmd("uname", "-s"));
                 osinfo.Add("K_RELEASE", drariraFunc.RunCmd("uname", "-r"));
                 osinfo.Add("K_VERSION", drariraFunc.RunCmd("uname", "-v"));
                 osinfo.Add("K_PROC_TYPE", drariraFunc.RunCmd("uname", "-p"));
                 osinfo.Add("K_HW_PLATFORM", drariraFunc.RunCmd("uname", "-i"));
                 osinfo.Add("OS_TYPE", drariraFunc.RunCmd("uname", "-o"));
                 osinfo.Add("HOST_ID", drariraFunc.RunCmd("hostid"));

                // get uptime
                if (File.Exists("/proc/uptime"))
                {
                    string cmdOP = drariraFunc.RunCmd("cat", "/proc/uptime");
                    // Same boot-time derivation as in getIGELOSDetails: whole seconds from the
                    // first /proc/uptime field are subtracted from the current time, which is then
                    // formatted as yyyyMMddHHmmss.
                    string this_up = cmdOP.Split(' ')[0].Split('.')[0];
                    string lformat = "yyyyMMddHHmmss";
                    DateTime dtLastBoot = DateTime.Now.AddSeconds(-Convert.ToDouble(this_up));
                     osinfo.Add("LastBootUpTime", dtLastBoot.ToString(lformat));
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <getOSDetails>:" + ex.Message, 1);
            }

            return osinfo;
        }

        /// <summary>
        /// Searches os_name, ignoring case, for the listed names in list order and stops at the
        /// first hit. "suse" maps to Novell, "mandrake" and "mandriva" to Mandriva, any other hit
        /// to the name itself. The final ToUpper makes every result upper case, e.g. "Welcome to
        /// Mandriva" gives "MANDRIVA". Without a hit the result is "".
        /// </summary>
        private string getOsManuf(string os_name)
        {
            string ret = "";
            string[] c = { "suse", "redhat", "debian", "ubuntu", "mandrake", "caldera", "xandros", "centos", "mandriva" };
            foreach (string t in c)
            {
                if (os_name.ToLower().Contains(t))
                {
                    if (t == "suse")
                    {
                        ret = "Novell";
                    }
                    else if (t == "mandrake" || t == "mandriva")
                    {
                        ret = "Mandriva";
                    }
                    else
                    {
                        ret = t.ToUpper();
                    }
                    break;
                }
            }
            return ret.ToUpper();
        }

        /// <summary>
        /// Fills one BASE_BOARD element from each lshw node whose id attribute is "core".
        /// GetElementsByTagName returns every node element in document order, nested ones included.
        /// Several core nodes would write into the same element, later values overwriting earlier
        /// ones. The element is appended only if an attribute was set, and then it also gets an
        /// empty Status.
        /// </summary>
        private void _getBOARDS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem = xmlDC.CreateElement("BASE_BOARD");
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    // Every attribute of the node is visited, but only an id attribute with the
                    // value "core" triggers the copy.
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue == "core")
                        {
                            XmlNodeList qChilds = t0Node.ChildNodes;
                            for (int u = 0; u < qChilds.Count; u++)
                            {
                                // Child node elements are sub-devices; skipping them keeps only
                                // the core node's own fields.
                                if (qChilds.Item(u).Name == "node"){
                                    continue;
                                }
                                switch (qChilds.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Caption", qChilds.Item(u).InnerText);
                                        resElem.SetAttribute("Description", qChilds.Item(u).InnerText);
                                        resElem.SetAttribute("Name", qChilds.Item(u).InnerText);
                                        resElem.SetAttribute("Tag", qChilds.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Product", qChilds.Item(u).InnerText);
                                        resElem.SetAttribute("Model", qChilds.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("Manufacturer", qChilds.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("physid", qChilds.Item(u).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("Version", qChilds.Item(u).InnerText);
                                        break;
                                    case "serial":
                                        string tStr = qChilds.Item(u).InnerText;
                                        // A serial starting with '/' keeps only the text up to the
                                        // next '/': "/ABC/DEF" gives "ABC".
                                        if (tStr.StartsWith("/"))
                                        {
                                            resElem.SetAttribute("SerialNumber", tStr.Split('/')[1]);
                                        }
                                        else
                                        {
                                            resElem.SetAttribute("SerialNumber", tStr);
                                        }
                                        break;
                                    case "slot":
                                        resElem.SetAttribute("SlotLayout", qChilds.Item(u).InnerText);
                                        break;
                                }
                            }
                        }
                    }
                }
                // An element without data is dropped, so BASE_BOARDS can stay empty.
                if (resElem.HasAttributes)
                {
                    resElem.SetAttribute("Status", "");
                    mainElement.AppendChild(resElem);
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getBOARDS>:" + ex.Message, 1);
            }
        }// _getBOARDS

        /// <summary>
        /// Same core-node scan as _getBOARDS, mapped to MOTH_DEVICE attribute names: product fills
        /// Name and Model, physid fills PNPDeviceID and version fills RevisionNumber. SystemName
        /// and the empty bus types are added only when something was found.
        /// </summary>
        private void _getMOTHDEV(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem = xmlDC.CreateElement("MOTH_DEVICE");
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue == "core")
                        {
                            XmlNodeList qChilds = t0Node.ChildNodes;
                            for (int u = 0; u < qChilds.Count; u++)
                            {
                                if (qChilds.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (qChilds.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Caption", qChilds.Item(u).InnerText);
                                        resElem.SetAttribute("Description", qChilds.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Name", qChilds.Item(u).InnerText);
                                        resElem.SetAttribute("Model", qChilds.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("vendor", qChilds.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("PNPDeviceID", qChilds.Item(u).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("RevisionNumber", qChilds.Item(u).InnerText);
                                        break;
                                    case "serial":
                                        resElem.SetAttribute("serial", qChilds.Item(u).InnerText);
                                        break;
                                    case "slot":
                                        resElem.SetAttribute("slot", qChilds.Item(u).InnerText);
                                        break;
                                }
                            }
                        }
                    }
                }
                if (resElem.HasAttributes)
                {
                    resElem.SetAttribute("SystemName", drariraFunc.HOST_NAME);
                    resElem.SetAttribute("PrimaryBusType", "");
                    resElem.SetAttribute("SecondaryBusType", "");
                    mainElement.AppendChild(resElem);
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getMOTHDEV>:" + ex.Message, 1);
            }
        }// _getMOTHDEV

        /// <summary>
        /// With IGEL_SCAN_MODE 1 the values are read with cat from the DMI files under
        /// /sys/devices/virtual/dmi/id, without lshw, and every attribute is set even when a read
        /// returns nothing. Otherwise the fields come from the lshw root node, and the UUID from
        /// its configuration list.
        /// </summary>
        private void _getCSPRODUCTS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int u, nConfs;
                XmlElement resElem = xmlDC.CreateElement("CS_PRODUCT");
                if (drariraFunc.IGEL_SCAN_MODE == 1)
                {
                        string pName = drariraFunc.RunCmd("cat", "/sys/devices/virtual/dmi/id/product_name");
                        string pSerial = drariraFunc.RunCmd("cat", "/sys/devices/virtual/dmi/id/product_serial");
                        string pUUID = drariraFunc.RunCmd("cat", "/sys/devices/virtual/dmi/id/product_uuid");
                        string pVers = drariraFunc.RunCmd("cat", "/sys/devices/virtual/dmi/id/product_version");
                        string vendor = drariraFunc.RunCmd("cat", "/sys/devices/virtual/dmi/id/sys_vendor");
                        resElem.SetAttribute("Name", pName);
                        resElem.SetAttribute("IdentifyingNumber", pSerial);
                        resElem.SetAttribute("UUID", pUUID);
                        resElem.SetAttribute("Version", pVers);
                        resElem.SetAttribute("Vendor", vendor);
                        resElem.SetAttribute("Description", "IGEL");
                        resElem.SetAttribute("Caption", "IGEL");
                }
                else
                {
                    // Only the document's top-level children are checked, so values come from a
                    // root element named node; with a differently named root, nothing is set and
                    // the element is not appended.
                    XmlNodeList docNodeList = lshwDoc.ChildNodes;
                    for (int i = 0; i < docNodeList.Count; i++)
                    {
                        XmlNode t0Node = docNodeList.Item(i);
                        if (t0Node.Name == "node")
                        {
                            XmlNodeList t0Childs = t0Node.ChildNodes;
                            for (int j = 0; j < t0Childs.Count; j++)
                            {
                                if (t0Childs.Item(j).Name == "node")
                                {
                                    continue;
                                }
                                switch (t0Childs.Item(j).Name)
                                {
                                    case "vendor":
                                        resElem.SetAttribute("Vendor", t0Childs.Item(j).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Name", t0Childs.Item(j).InnerText);
                                        break;
                                    case "description":
                                        resElem.SetAttribute("Description", t0Childs.Item(j).InnerText);
                                        resElem.SetAttribute("Caption", t0Childs.Item(j).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("Version", t0Childs.Item(j).InnerText);
                                        break;
                                    case "serial":
                                        resElem.SetAttribute("IdentifyingNumber", t0Childs.Item(j).InnerText);
                                        break;
                                    case "configuration":
                                        XmlNodeList confNodes = t0Childs.Item(j).ChildNodes;
                                        nConfs = confNodes.Count;
                                        for (u = 0; u < nConfs; u++)
                                        {
                                            XmlNode qNode = confNodes.Item(u);
                                            XmlAttributeCollection attrC = qNode.Attributes;
                                            bool found = false;
                                            // Inside a configuration entry the id attribute must
                                            // come before the value attribute: id="uuid" sets
                                            // found, the next value attribute is taken as the
                                            // UUID, and the flag is cleared. Attributes are
                                            // visited in the order they appear in the file.
                                            for (int k = 0; k < attrC.Count; k++)
                                            {
                                                if ((attrC.Item(k).Name == "id") && (attrC.Item(k).Value == "uuid"))
                                                {
                                                    found = true;
                                                }
                                                else if (found & attrC.Item(k).Name == "value")
                                                {
                                                    resElem.SetAttribute("UUID", attrC.Item(k).Value);
                                                    found = false;
                                                }
                                            }
                                        }// for u
                                        break;

                                }
                            } //for j
                        }//if T0 node
                    }//for i
                }//else not IGEL
                // Appended only when at least one attribute was set; in IGEL mode that is always
                // the case.
                if (resElem.HasAttributes) mainElement.AppendChild(resElem);
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getCSPRODUCTS>:" + ex.Message, 1);
            }
        }// _getCSPRODUCTS


        /// <summary>
        /// Reads manufacturer, model and description from a root element named node (top-level
        /// children only), then scans all nodes for memory size and processor counts. SystemType is
        /// set from uname -i in every case, so the element is appended whenever the method gets
        /// that far.
        /// </summary>
        private void _getCSYSTEMS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes, procs, logProcs;
                XmlElement resElem = xmlDC.CreateElement("C_SYSTEM");
                XmlNodeList docNodeList = lshwDoc.ChildNodes;
                for (int i = 0; i < docNodeList.Count; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    if (t0Node.Name == "node")
                    {
                        XmlNodeList t0Childs = t0Node.ChildNodes;
                        for (int j = 0; j < t0Childs.Count; j++)
                        {
                            if (t0Childs.Item(j).Name == "node")
                            {
                                continue;
                            }
                            switch (t0Childs.Item(j).Name)
                            {
                                case "vendor":
                                    resElem.SetAttribute("Manufacturer", t0Childs.Item(j).InnerText);
                                    break;
                                case "product":
                                    resElem.SetAttribute("Model", t0Childs.Item(j).InnerText);
                                    break;
                                case "description":
                                    resElem.SetAttribute("Description", t0Childs.Item(j).InnerText);
                                    break;
                            }
                        }//for j
                    }
                }

                // The output of uname -i is written as given.
                resElem.SetAttribute("SystemType", drariraFunc.RunCmd("uname", "-i"));

                procs = logProcs = 0;
                docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode docNode = docNodeList.Item(i);
                    XmlAttributeCollection attrC = docNode.Attributes;
					int nAttrs = attrC.Count;
                    for (int j = 0; j < nAttrs; j++)
                    {
                        XmlNode tNode = attrC.Item(j);
                        string tn = tNode.Name;
                        string tv = tNode.Value;
                        // TotalPhysicalMemory is the size text of the node with id "memory"; with
                        // several such nodes the last one wins.
                        if ((tn == "id") && (tv == "memory"))
                        {
                            XmlNodeList tChilds = docNode.ChildNodes;
							int tcc=tChilds.Count;
                            for (int k = 0; k < tcc; k++)
                            {
                                if (tChilds.Item(k).Name == "node")
                                {
                                }
                                else if (tChilds.Item(k).Name == "size")
                                    resElem.SetAttribute("TotalPhysicalMemory", tChilds.Item(k).InnerText);
                            }
                        }
                        // StartsWith("cpu") matches ids such as "cpu:0" and "cpu:1". Each matching
                        // node adds one logical processor, and one physical processor when it has
                        // a slot child: two cpu nodes with slots give 2 and 2, a cpu node without
                        // slot adds only to the logical count.
                        if ((tn == "id")&&(tv.StartsWith("cpu")))
                        {
                            logProcs++;
                            XmlNodeList tChilds = docNode.ChildNodes;
                            for (int k = 0; k < tChilds.Count; k++)
                            {
                                if (tChilds.Item(k).Name == "node")
                                {
                                }
                                else if (tChilds.Item(k).Name == "slot")
                                    procs++;
                            }
                        }

                    }
                }
                if (resElem.HasAttributes)
                {
                    resElem.SetAttribute("NumberOfProcessors", procs.ToString());
                    resElem.SetAttribute("NumberOfLogicalProcessors", logProcs.ToString());
                    resElem.SetAttribute("PrimaryOwnerContact", "");
                    resElem.SetAttribute("PrimaryOwnerName", "");
                    mainElement.AppendChild(resElem);
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getCSYSTEMS>:" + ex.Message, 1);
            }
        }// _getCSYSTEMS

        /// <summary>
        /// Creates one BIOS element for each node with id "firmware", from its direct children.
        /// Fixed values for SerialNumber, CurrentLanguage, Status and the SMBIOS version attributes
        /// are added only to elements that received data.
        /// </summary>
        private void _getBIOS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue == "firmware")
                        {
                            resElem = xmlDC.CreateElement("BIOS");
                            XmlNodeList t0Childs = t0Node.ChildNodes;
                            for (int u = 0; u < t0Childs.Count; u++)
                            {
                                if (t0Childs.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (t0Childs.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Description", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Caption", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Name", t0Childs.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("Manufacturer", t0Childs.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("physid", t0Childs.Item(u).InnerText);
                                        break;
                                    case "version":
                                        string tmp = t0Childs.Item(u).InnerText;
                                        // A version like "ABC (x/y)" is split into Version "ABC"
                                        // and ReleaseDate "x.y". IndexOf("(") is 4, the -1 drops
                                        // the space before the parenthesis, and the length 9 - 4 -
                                        // 2 = 3 keeps only the text between the parentheses. A
                                        // parenthesis at position 0 is not split. Slashes become
                                        // dots.
                                        if (tmp.IndexOf("(") > 0)
                                        {
                                            string ver = tmp.Substring(0, tmp.IndexOf("(") - 1);
                                            string rDate = tmp.Substring(tmp.IndexOf("(") + 1, tmp.Length - tmp.IndexOf("(") - 2);
                                            rDate = rDate.Replace("/", ".");
                                            resElem.SetAttribute("SMBIOSBIOSVersion", ver);
                                            resElem.SetAttribute("Version", ver);
                                            resElem.SetAttribute("ReleaseDate", rDate);
                                        }
                                        else
                                        {
                                            resElem.SetAttribute("SMBIOSBIOSVersion", t0Childs.Item(u).InnerText);
                                            resElem.SetAttribute("Version", t0Childs.Item(u).InnerText);
                                            resElem.SetAttribute("ReleaseDate", "");
                                        }
                                        break;
                                    case "size":
                                        resElem.SetAttribute("size", t0Childs.Item(u).InnerText);
                                        break;
                                    case "capacity":
                                        resElem.SetAttribute("capacity", t0Childs.Item(u).InnerText);
                                        break;
                                }
                            }
                            if (resElem.HasAttributes)
                            {
                                resElem.SetAttribute("SerialNumber", "");
                                resElem.SetAttribute("CurrentLanguage", "");
                                resElem.SetAttribute("Status", "OK");
                                resElem.SetAttribute("SMBIOSMajorVersion", "2.5");
                                resElem.SetAttribute("SMBIOSMinorVersion", "");
                                mainElement.AppendChild(resElem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getBIOS>:" + ex.Message, 1);
            }
        }// _getBIOS


        /// <summary>
        /// Creates one CDROM element per node with the exact id "cdrom". The parent node describes
        /// the controller and is read first; the drive's own children follow. The two sets use
        /// different attribute names, so neither overwrites the other.
        /// </summary>
        private void _getCDROMS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue == "cdrom")
                        {
                            resElem = xmlDC.CreateElement("CDROM");
                            // The parent's child node elements fall through the switch, because no
                            // case matches "node".
                            XmlNode cParent = t0Node.ParentNode;
                            XmlNodeList cChilds = cParent.ChildNodes;
                            for (int u = 0; u < cChilds.Count; u++)
                            {
                                switch (cChilds.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("controller_descr", cChilds.Item(u).InnerText);
                                        resElem.SetAttribute("InterfaceType", cChilds.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("controller_product", cChilds.Item(u).InnerText);
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("ControllerID", cChilds.Item(u).InnerText);
                                        break;
                                    case "logicalname":
                                        resElem.SetAttribute("controller_logical_name", cChilds.Item(u).InnerText);
                                        break;
                                }
                            }
                            XmlNodeList t0Childs = t0Node.ChildNodes;
                            for (int u = 0; u < t0Childs.Count; u++)
                            {
                                if (t0Childs.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (t0Childs.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Description", t0Childs.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Caption", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Name", t0Childs.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("Manufacturer", t0Childs.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("physid", t0Childs.Item(u).InnerText);
                                        break;
                                    case "logicalname":
                                        resElem.SetAttribute("Drive", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Id", t0Childs.Item(u).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("version", t0Childs.Item(u).InnerText);
                                        break;
                                    case "slot":
                                        resElem.SetAttribute("slot", t0Childs.Item(u).InnerText);
                                        break;
                                }
                            }
                            if (resElem.HasAttributes)
                            {
                                mainElement.AppendChild(resElem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getCDROMS>:" + ex.Message, 1);
            }
        }// _getCDROMS


        /// <summary>
        /// Prefers /proc/cpuinfo: each block separated by blank lines becomes one CPU element,
        /// keyed by the lower-cased text before the first colon. When the file is missing, lshw
        /// nodes whose id starts with "cpu:" are used instead.
        /// </summary>
        private void _getCPUS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                if (File.Exists("/proc/cpuinfo"))
                {
                    ArrayList cpu_infos = drariraFunc.ReadFile("/proc/cpuinfo","array");
                    XmlElement resElem = xmlDC.CreateElement("CPU");
                    bool first = true;
                    string proc_modell="";

                    // A block is closed by a blank line: the element is then completed and
                    // appended, and first is reset so the next non-empty line starts a new
                    // element. A block without a blank line after it is not appended.
                    foreach (string line in cpu_infos)
                    {
                        if (line.Trim() != "")
                        {
                            if (first)
                            {
                                // A fresh element is created at the start of each block, replacing
                                // the one created before the loop.
                                resElem = xmlDC.CreateElement("CPU");
                                first = false;
                                proc_modell = "";
                            }
                            // IndexOf(":") > 0 skips lines without a colon and lines starting with
                            // one. The key keeps inner spaces, so "cpu MHz : 2400.000" gives key
                            // "cpu mhz" and value "2400.000", which is written as "2400" once
                            // ".000" is removed.
                            if (line.Trim().IndexOf(":") > 0)
                            {
                                string var = line.Substring(0, line.IndexOf(":")).Trim().ToLower();
                                string val = line.Substring(line.IndexOf(":") + 1).Trim();
                                switch (var)
                                {
                                    case "processor":
                                        // processor "0" gives DeviceID "CPU0".
                                        resElem.SetAttribute("DeviceID", "CPU" + val);
                                        break;
                                    case "vendor_id":
                                        resElem.SetAttribute("Manufacturer", val);
                                        break;
                                    case "cpu family":
                                        resElem.SetAttribute("Family", val);
                                        break;
                                    case "model":
                                        resElem.SetAttribute("model", val);
                                        resElem.SetAttribute("Revision", val);
                                        // proc_modell collects model and stepping into the Version
                                        // text in the order of the lines: model 5 and stepping 3
                                        // give "Modell 5, Stepping 3".
                                        proc_modell = proc_modell + "Modell " + val;
                                        break;
                                    case "model name":
                                        resElem.SetAttribute("Caption", val);
                                        resElem.SetAttribute("Description", val);
                                        resElem.SetAttribute("Name", val);
                                        break;
                                    case "stepping":
                                        resElem.SetAttribute("Stepping", val);
                                        proc_modell = proc_modell + ", Stepping " + val;
                                        break;
                                    case "cpu mhz":
                                        resElem.SetAttribute("CurrentClockSpeed", val.Replace(".000", ""));
                                        break;
                                    case "cache size":
                                        // Removes the " KB" unit: "6144 KB" gives "6144".
                                        resElem.SetAttribute("L2CacheSize", val.Replace(" KB", ""));
                                        break;
                                    case "physical id":
                                        resElem.SetAttribute("physical_id", val);
                                        break;
                                    case "siblings":
                                        resElem.SetAttribute("siblings", val);
                                        break;
                                    case "core id":
                                        resElem.SetAttribute("core_id", val);
                                        break;
                                    case "cpu cores":
                                        // cpu cores fills both counts with the same value;
                                        // siblings is written only as its own attribute.
                                        resElem.SetAttribute("NumberOfCores", val);
                                        resElem.SetAttribute("NumberOfLogicalProcessors", val);
                                        break;
                                    case "apicid":
                                        resElem.SetAttribute("apicid", val);
                                        break;
                                    case "initial apicid":
                                        resElem.SetAttribute("initial_apicid", val);
                                        break;
                                    case "fdiv_bug":
                                        resElem.SetAttribute("fdiv_bug", val);
                                        break;
                                    case "hlt_bug":
                                        resElem.SetAttribute("hlt_bug", val);
                                        break;
                                    case "f00f_bug":
                                        resElem.SetAttribute("f00f_bug", val);
                                        break;
                                    case "coma_bug":
                                        resElem.SetAttribute("coma_bug", val);
                                        break;
                                    case "fpu":
                                        resElem.SetAttribute("fpu", val);
                                        break;
                                    case "fpu_exception":
                                        resElem.SetAttribute("fpu_exception", val);
                                        break;
                                    case "cpuid level":
                                        resElem.SetAttribute("Level", val);
                                        break;
                                    case "wp":
                                        resElem.SetAttribute("wp", val);
                                        break;
                                    case "flags":
                                        resElem.SetAttribute("flags", val);
                                        break;
                                    case "bogomips":
                                        resElem.SetAttribute("bogomips", val);
                                        break;
                                    case "clflush size":
                                        resElem.SetAttribute("clflush_size", val);
                                        break;
                                    case "power management":
                                        resElem.SetAttribute("PowerManagementCapabilities", val);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            if (resElem.HasAttributes)
                            {
                                // _getCPUSExt is called for each block and returns data of the
                                // first lshw node whose id starts with "cpu:", so every CPU
                                // element gets the same four values.
                                Hashtable hAr = _getCPUSExt(ref lshwDoc);
                                if (hAr.Count > 0)
                                {
                                    resElem.SetAttribute("MaxClockSpeed", hAr["capacity"].ToString());
                                    resElem.SetAttribute("ProcessorId", hAr["serial"].ToString());
                                    resElem.SetAttribute("DataWidth", hAr["width"].ToString());
                                    resElem.SetAttribute("ExtClock", hAr["clock"].ToString());
                                }
                                // ProcessorType and Role are fixed values; Version is the model
                                // and stepping text collected above.
                                resElem.SetAttribute("ProcessorType", "3");
                                resElem.SetAttribute("Role", "CPU");
                                resElem.SetAttribute("Version", proc_modell);

                                mainElement.AppendChild(resElem);
                            }
                            first = true;
                        }
                    }//foreach

                }
                else
                {
                    // lshw fallback: one CPU element per node whose id starts with "cpu:"; Role
                    // receives lshw's description and DeviceID its slot.
                    XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                    nNodes = docNodeList.Count;
                    for (int i = 0; i < nNodes; i++)
                    {
                        XmlNode t0Node = docNodeList.Item(i);
                        XmlAttributeCollection attrC = t0Node.Attributes;
                        int t0AttrCount = attrC.Count;
                        for (int j = 0; j < t0AttrCount; j++)
                        {
                            XmlNode q = attrC.Item(j);
                            string qName = q.Name;
                            string qValue = q.Value;
                            if (qName == "id" && qValue.StartsWith("cpu:"))
                            {
                                XmlElement resElem = xmlDC.CreateElement("CPU");
                                XmlNodeList t0Childs = t0Node.ChildNodes;
                                for (int u = 0; u < t0Childs.Count; u++)
                                {
                                    if (t0Childs.Item(u).Name == "node")
                                    {
                                        continue;
                                    }
                                    switch (t0Childs.Item(u).Name)
                                    {
                                        case "description":
                                            resElem.SetAttribute("Role", t0Childs.Item(u).InnerText);
                                            break;
                                        case "product":
                                            resElem.SetAttribute("Caption", t0Childs.Item(u).InnerText);
                                            resElem.SetAttribute("Description", t0Childs.Item(u).InnerText);
                                            break;
                                        case "vendor":
                                            resElem.SetAttribute("Manufacturer", t0Childs.Item(u).InnerText);
                                            break;
                                        case "physid":
                                            resElem.SetAttribute("physid", t0Childs.Item(u).InnerText);
                                            break;
                                        case "version":
                                            resElem.SetAttribute("Version", t0Childs.Item(u).InnerText);
                                            break;
                                        case "serial":
                                            resElem.SetAttribute("serialnumber", t0Childs.Item(u).InnerText);
                                            break;
                                        case "slot":
                                            resElem.SetAttribute("DeviceID", t0Childs.Item(u).InnerText);
                                            break;
                                    }
                                }
                                if (resElem.HasAttributes)
                                {
                                    mainElement.AppendChild(resElem);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getCPUS>:" + ex.Message, 1);
            }
        }// _getCPUS


        /// <summary>
        /// Returns serial, capacity, width and clock of the first node whose id starts with "cpu:",
        /// as strings. The keys start as "", so callers can read all four even when no such node
        /// exists.
        /// </summary>
        private Hashtable _getCPUSExt(ref XmlDocument lshwDoc)
        {
            int nNodes;
            Hashtable result = new Hashtable();
            result.Add("serial", "");
            result.Add("capacity", "");
            result.Add("width", "");
            result.Add("clock", "");

            try
            {
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue.StartsWith("cpu:"))
                        {
                            XmlNodeList xChildNodes = t0Node.ChildNodes;
                            for (int u = 0; u < xChildNodes.Count; u++)
                            {
                                if (xChildNodes.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (xChildNodes.Item(u).Name)
                                {
                                    case "serial":
                                        result["serial"] = xChildNodes.Item(u).InnerText;
                                        break;
                                    case "capacity":
                                        // Integer division by 1000000, e.g. capacity 2400000000
                                        // gives "2400". A non-numeric value throws; the catch logs
                                        // it, and the keys set so far remain.
                                        long tmp = Convert.ToInt64(xChildNodes.Item(u).InnerText) / 1000000;
                                        result["capacity"] = tmp.ToString();
                                        break;
                                    case "width":
                                        result["width"] = xChildNodes.Item(u).InnerText;
                                        break;
                                    case "clock":
                                        long tmp2 = Convert.ToInt64(xChildNodes.Item(u).InnerText) / 1000000;
                                        result["clock"] = tmp2.ToString();
                                        break;
                                }
                            }
                            // Stops at the first cpu node found; later cpu nodes are never read.
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getCPUSExt>:" + ex.Message, 1);
            }
            return result;
        }// _getCPUSExt

        /// <summary>
        /// One HDD element per node whose id starts with "disk". Controller data come from the
        /// parent node as in _getCDROMS, then the disk's own children follow. TotalCylinders is
        /// derived from the size text by getCyl4HDD.
        /// </summary>
        private void _getHDDS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNodeList t0Childs;
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlNode t1Node, tNode;
                    XmlNodeList t1Childs;
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        t1Node = attrC.Item(j);
                        string t1Name = t1Node.Name;
                        string t1Value = t1Node.Value;
                        if (t1Name == "id" && t1Value.StartsWith("disk"))
                        {
                            resElem = xmlDC.CreateElement("HDD");
                            // The parent loop does not skip child node elements; they fall through
                            // the switch, because no case matches "node".
                            tNode = t0Node.ParentNode;
                            t1Childs = tNode.ChildNodes;
                            for (int u = 0; u < t1Childs.Count; u++)
                            {
                                switch (t1Childs.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("controller_descr", t1Childs.Item(u).InnerText);
                                        resElem.SetAttribute("InterfaceType", t1Childs.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("controller_product", t1Childs.Item(u).InnerText);
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("ControllerID", t1Childs.Item(u).InnerText);
                                        break;
                                    case "logicalname":
                                        resElem.SetAttribute("controller_logical_name", t1Childs.Item(u).InnerText);
                                        break;
                                }
                            }
                            int parts=0;
                            t0Childs = t0Node.ChildNodes;
                            for (int k = 0; k < t0Childs.Count; k++)
                            {
                                switch (t0Childs.Item(k).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Description", t0Childs.Item(k).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Caption", t0Childs.Item(k).InnerText);
                                        resElem.SetAttribute("Model", t0Childs.Item(k).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("Manufacturer", t0Childs.Item(k).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("DeviceID", t0Childs.Item(k).InnerText);
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("PNPDeviceID", t0Childs.Item(k).InnerText);
                                        break;
                                    case "dev":
                                        resElem.SetAttribute("dev", t0Childs.Item(k).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("version", t0Childs.Item(k).InnerText);
                                        break;
                                    case "serial":
                                        resElem.SetAttribute("SerialNumber", t0Childs.Item(k).InnerText);
                                        break;
                                    case "size":
                                        resElem.SetAttribute("Size", t0Childs.Item(k).InnerText);
                                        resElem.SetAttribute("TotalCylinders", drariraFunc.getCyl4HDD(t0Childs.Item(k).InnerText));
                                        break;
                                    // Child node elements are counted here instead of skipped, so
                                    // Partitions is the number of sub-nodes of the disk.
                                    case "node":
                                        parts++;
                                        break;
                                }
                            }
                            if (resElem.HasAttributes)
                            {
                                // The geometry attributes below are fixed constants, written the
                                // same for every disk.
                                resElem.SetAttribute("Partitions",parts.ToString());
                                resElem.SetAttribute("BytesPerSector", "512");
                                resElem.SetAttribute("SectorsPerTrack", "63");
                                resElem.SetAttribute("TotalHeads", "255");
                                resElem.SetAttribute("TracksPerCylinder", "255");
                                mainElement.AppendChild(resElem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getHDDS>:" + ex.Message, 1);
            }
        }// _getHDDS


        /// <summary>
        /// One PHYSICAL_MEMORY element per child node (memory bank) of each node with id "memory".
        /// The bank's size goes to Capacity, its physid to DeviceLocator and its slot to BankLabel.
        /// </summary>
        private void _getRAM(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes, u;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNodeList tmpList;
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;

                        if (qName == "id" && qValue == "memory")
                        {
                            tmpList = t0Node.ChildNodes;
                            for (u = 0; u < tmpList.Count; u++)
                            {
                                // The bank's own children are read without skipping deeper nodes,
                                // which match no case; a bank without any recognised child is not
                                // appended.
                                if (tmpList.Item(u).Name == "node")
                                {
                                    resElem = xmlDC.CreateElement("PHYSICAL_MEMORY");
                                    XmlNodeList memNodes = tmpList.Item(u).ChildNodes;
                                    for (int y = 0; y < memNodes.Count; y++)
                                    {
                                        switch (memNodes.Item(y).Name)
                                        {
                                            case "description":
                                                resElem.SetAttribute("Description", memNodes.Item(y).InnerText);
                                                resElem.SetAttribute("Caption", memNodes.Item(y).InnerText);
                                                resElem.SetAttribute("Name", memNodes.Item(y).InnerText);
                                                break;
                                            case "product":
                                                resElem.SetAttribute("Tag", memNodes.Item(y).InnerText);
                                                break;
                                            case "vendor":
                                                resElem.SetAttribute("Manufacturer", memNodes.Item(y).InnerText);
                                                break;
                                            case "physid":
                                                resElem.SetAttribute("DeviceLocator", memNodes.Item(y).InnerText);
                                                break;
                                            case "slot":
                                                resElem.SetAttribute("BankLabel", memNodes.Item(y).InnerText);
                                                break;
                                            case "serial":
                                                resElem.SetAttribute("SerialNumber", memNodes.Item(y).InnerText);
                                                break;
                                            case "size":
                                                resElem.SetAttribute("Capacity", memNodes.Item(y).InnerText);
                                                break;
                                            case "width":
                                                resElem.SetAttribute("TotalWidth", memNodes.Item(y).InnerText);
                                                resElem.SetAttribute("DataWidth", memNodes.Item(y).InnerText);
                                                break;
                                        }
                                    }
                                    if (resElem.HasAttributes)
                                    {
                                        mainElement.AppendChild(resElem);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getRAM>:" + ex.Message, 1);
            }
        }// _getRAM


        /// <summary>
        /// Counts the child nodes (banks) of every node with id "memory" and writes the total as
        /// MemoryDevices. The single PHYSICAL_MEMORYARRAY element is appended even when no memory
        /// node exists, then with MemoryDevices "0".
        /// </summary>
        private void _getMEMARRAYS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes, u, countSlots;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                resElem = xmlDC.CreateElement("PHYSICAL_MEMORYARRAY");
                countSlots = 0;
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNodeList tmpList;
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;

                        if (qName == "id" && qValue == "memory")
                        {
                            tmpList = t0Node.ChildNodes;
                            for (u = 0; u < tmpList.Count; u++)
                            {
                                if (tmpList.Item(u).Name == "node")
                                {
                                    countSlots++;
                                }
                            }
                        }
                    }
                }
                // Fixed texts; only MemoryDevices carries scanned data.
                string smN = "Realer Speicherarray";
                resElem.SetAttribute("Caption", smN);
                resElem.SetAttribute("Name", smN);
                resElem.SetAttribute("Description", smN);
                resElem.SetAttribute("Manufacturer", "");
                resElem.SetAttribute("Tag", "Physical Memory Array 0");
                resElem.SetAttribute("Model", "");
                resElem.SetAttribute("Version", "");
                resElem.SetAttribute("SerialNumber", "");
                resElem.SetAttribute("MaxCapacity", "");
                resElem.SetAttribute("MemoryDevices", countSlots.ToString());
                mainElement.AppendChild(resElem);
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getMEMARRAYS>:" + ex.Message, 1);
            }
        }// _getMEMARRAYS

        /// <summary>
        /// One VIDEO_CONTROLLER element per node with the exact id "display", from its direct
        /// children; version fills both DriverVersion and version.
        /// </summary>
        private void _getVIDEO(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue == "display")
                        {
                            resElem = xmlDC.CreateElement("VIDEO_CONTROLLER");
                            XmlNodeList t0Childs = t0Node.ChildNodes;
                            for (int u = 0; u < t0Childs.Count; u++)
                            {
                                if (t0Childs.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (t0Childs.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Description", t0Childs.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Product", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Caption", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Name", t0Childs.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("Manufacturer", t0Childs.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("DeviceID", t0Childs.Item(u).InnerText);
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("PNPDeviceID", t0Childs.Item(u).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("DriverVersion", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("version", t0Childs.Item(u).InnerText);
                                        break;
                                    case "clock":
                                        resElem.SetAttribute("clock", t0Childs.Item(u).InnerText);
                                        break;
                                    case "width":
                                        resElem.SetAttribute("width", t0Childs.Item(u).InnerText);
                                        break;
                                }
                            }
                            if (resElem.HasAttributes)
                            {
                                mainElement.AppendChild(resElem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getVIDEO>:" + ex.Message, 1);
            }
        }// _getVIDEO


        /// <summary>
        /// One SOUND element per node with id "multimedia", mapped like the video controllers;
        /// product fills Caption, Name and ProductName.
        /// </summary>
        private void _getSOUND(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue == "multimedia")
                        {
                            resElem = xmlDC.CreateElement("SOUND");
                            XmlNodeList t0Childs = t0Node.ChildNodes;
                            for (int u = 0; u < t0Childs.Count; u++)
                            {
                                if (t0Childs.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (t0Childs.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Description", t0Childs.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Caption", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Name", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("ProductName", t0Childs.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("Manufacturer", t0Childs.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("physid", t0Childs.Item(u).InnerText);
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("DeviceID", t0Childs.Item(u).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("DriverVersion", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Version", t0Childs.Item(u).InnerText);
                                        break;
                                    case "clock":
                                        resElem.SetAttribute("clock", t0Childs.Item(u).InnerText);
                                        break;
                                    case "width":
                                        resElem.SetAttribute("width", t0Childs.Item(u).InnerText);
                                        break;
                                }
                            }
                            if (resElem.HasAttributes)
                            {
                                mainElement.AppendChild(resElem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getSOUND>:" + ex.Message, 1);
            }
        }// _getSOUND


        /// <summary>
        /// One USBCONTROLLER element per node whose id starts with "usb", such as "usb:0"; businfo
        /// becomes DeviceID.
        /// </summary>
        private void _getUSBControllers(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue.StartsWith("usb"))
                        {
                            resElem = xmlDC.CreateElement("USBCONTROLLER");
                            XmlNodeList t0Childs = t0Node.ChildNodes;
                            for (int u = 0; u < t0Childs.Count; u++)
                            {
                                if (t0Childs.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (t0Childs.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Description", t0Childs.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Caption", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Name", t0Childs.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("Manufacturer", t0Childs.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("physid", t0Childs.Item(u).InnerText);
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("DeviceID", t0Childs.Item(u).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("version", t0Childs.Item(u).InnerText);
                                        break;
                                    case "clock":
                                        resElem.SetAttribute("clock", t0Childs.Item(u).InnerText);
                                        break;
                                    case "width":
                                        resElem.SetAttribute("width", t0Childs.Item(u).InnerText);
                                        break;
                                }
                            }
                            if (resElem.HasAttributes)
                            {
                                mainElement.AppendChild(resElem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getUSBControllers>:" + ex.Message, 1);
            }

        }// _getUSBControllers


        /// <summary>
        /// One LOGICALDISK element per node whose id starts with "volume". The logical name fills
        /// Caption, Name and DeviceID and is used to look up the free space.
        /// </summary>
        private void _getVOLUMES(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                // df -lk runs once before the loop, and every volume looks up its free space in
                // this same text through GetFree4Disk.
                string cmdS = drariraFunc.RunCmd("/bin/df", "-lk", true);
                // device is written by the logicalname case and read by the size case; it is
                // declared outside the loop, so it keeps its value from one volume node to the
                // next.
                string device = "";
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNodeList tmpList;
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue.StartsWith("volume"))
                        {
                            resElem = xmlDC.CreateElement("LOGICALDISK");
                            tmpList = t0Node.ChildNodes;
                            for (int u = 0; u < tmpList.Count; u++)
                            {
                                if (tmpList.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (tmpList.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Description", tmpList.Item(u).InnerText);
                                        resElem.SetAttribute("FileSystem", tmpList.Item(u).InnerText);
                                        resElem.SetAttribute("VolumeName", tmpList.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("vendor", tmpList.Item(u).InnerText);
                                        break;
                                    case "logicalname":
                                        resElem.SetAttribute("Caption", tmpList.Item(u).InnerText);
                                        resElem.SetAttribute("Name", tmpList.Item(u).InnerText);
                                        resElem.SetAttribute("DeviceID", tmpList.Item(u).InnerText);
                                        device = tmpList.Item(u).InnerText;
                                        string freeSpace = drariraFunc.GetFree4Disk(tmpList.Item(u).InnerText, cmdS);
                                        resElem.SetAttribute("FreeSpace", freeSpace);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("physid", tmpList.Item(u).InnerText);
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("businfo", tmpList.Item(u).InnerText);
                                        break;
                                    case "dev":
                                        resElem.SetAttribute("dev", tmpList.Item(u).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("version", tmpList.Item(u).InnerText);
                                        break;
                                    case "serial":
                                        resElem.SetAttribute("VolumeSerialNumber", tmpList.Item(u).InnerText);
                                        break;
                                    case "size":
                                        // With IGEL_SCAN_MODE 1 and a device that passes
                                        // IsSafeCmdArg, the size comes from fdisk -l --bytes
                                        // output through GetSize4Disk; otherwise lshw's size text
                                        // is used. An empty device also passes the character
                                        // check.
                                        if (drariraFunc.IGEL_SCAN_MODE == 1 && IsSafeCmdArg(device))
                                        {
                                            string cmdS2 = drariraFunc.RunCmd("/sbin/fdisk", "-l --bytes " + device, true);
                                            string size = drariraFunc.GetSize4Disk(device, cmdS2);
                                            resElem.SetAttribute("Size", size);
                                        }
                                        else
                                        {
                                            resElem.SetAttribute("Size", tmpList.Item(u).InnerText);
                                        }
                                        break;
                                    case "capacity":
                                        resElem.SetAttribute("capacity", tmpList.Item(u).InnerText);
                                        break;
                                }
                            }
                            if (resElem.HasAttributes)
                            {
                                // DriveType and VolumeDirty are fixed values, written for every
                                // volume that received data.
                                resElem.SetAttribute("DriveType", "3");
                                resElem.SetAttribute("VolumeDirty", "0");
                                mainElement.AppendChild(resElem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getVOLUMES>:" + ex.Message, 1);
            }
        }// _getVOLUMES

        /// <summary>
        /// One NACNWCARD element per node whose id starts with "network". SystemName and Installed
        /// are set before the children are read, so every such node is appended.
        /// </summary>
        private void _getNICS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue.StartsWith("network"))
                        {
                            resElem = xmlDC.CreateElement("NACNWCARD");
                            resElem.SetAttribute("SystemName", drariraFunc.HOST_NAME);
                            resElem.SetAttribute("Installed", "Wahr");
                            XmlNodeList t0Childs = t0Node.ChildNodes;
                            for (int u = 0; u < t0Childs.Count; u++)
                            {
                                if (t0Childs.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (t0Childs.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("AdapterType", t0Childs.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Caption", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Description", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("ProductName", t0Childs.Item(u).InnerText);
                                        break;
                                    case "logicalname":
                                        resElem.SetAttribute("Name", t0Childs.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("Manufacturer", t0Childs.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("physid", t0Childs.Item(u).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("Version", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("DriverVersion", t0Childs.Item(u).InnerText);
                                        break;
                                    case "serial":
                                        // The lshw serial of a network node is stored as
                                        // MACAddress; size and capacity become Speed and MaxSpeed.
                                        resElem.SetAttribute("MACAddress", t0Childs.Item(u).InnerText);
                                        break;
                                    case "size":
                                        resElem.SetAttribute("Speed", t0Childs.Item(u).InnerText);
                                        break;
                                    case "capacity":
                                        resElem.SetAttribute("MaxSpeed", t0Childs.Item(u).InnerText);
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("PNPDeviceID", t0Childs.Item(u).InnerText);
                                        break;
                                    case "width":
                                        resElem.SetAttribute("width", t0Childs.Item(u).InnerText);
                                        break;
                                    case "clock":
                                        resElem.SetAttribute("clock", t0Childs.Item(u).InnerText);
                                        break;
                                }
                            }
                            if (resElem.HasAttributes)
                            {
                                mainElement.AppendChild(resElem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getNICS>:" + ex.Message, 1);
            }
        }// _getNICS

        /// <summary>
        /// Builds one NAC element per node whose id starts with "network", joining lshw data with
        /// the live configuration. getIFDetails supplies gateway, address, mask and DNS settings
        /// for the node's logical name. When lshw gives no logical name, the getAllIFs entry at the
        /// same position is used. IPEnabled starts as "Wahr" and becomes "Falsch" when no address
        /// is found.
        /// </summary>
        private void _getNACS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC, ref XmlElement headerElem)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                // getAllIFs runs once before the loop, and its entries are taken by position.
                ArrayList all_ifs = getAllIFs();
                int mListe = 0;
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        XmlNode q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue.StartsWith("network"))
                        {
                            resElem = xmlDC.CreateElement("NAC");
                            string IFace = "";
                            XmlNodeList t0Childs = t0Node.ChildNodes;
                            for (int u = 0; u < t0Childs.Count; u++)
                            {
                                if (t0Childs.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (t0Childs.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Description", t0Childs.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Caption", t0Childs.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("Index", t0Childs.Item(u).InnerText);
                                        break;
                                    case "serial":
                                        resElem.SetAttribute("MACAddress", t0Childs.Item(u).InnerText);
                                        break;
                                    case "logicalname":
                                        resElem.SetAttribute("logicalname", t0Childs.Item(u).InnerText);
                                        IFace = t0Childs.Item(u).InnerText;
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("businfo", t0Childs.Item(u).InnerText);
                                        break;
                                }
                            }
                            // Domain and host name are the same for every adapter.
                            resElem.SetAttribute("DNSDomain", drariraFunc.DOMAIN_NAME);
                            resElem.SetAttribute("DNSHostName", drariraFunc.HOST_NAME);
                            resElem.SetAttribute("IPEnabled", "Wahr");
                            // Called even for an empty IFace; then IPAddr and NetMask are "" and
                            // only the DNS and gateway keys carry values. The table is read with
                            // ToString below, so all five keys must exist, or the exception ends
                            // the method and later adapters are left out.
                            Hashtable iFaceInfo = getIFDetails(IFace);
                            XmlElement resElem2 = xmlDC.CreateElement("DefaultIPGateway");
                            resElem2.SetAttribute("Value", iFaceInfo["DefGW"].ToString());
                            resElem.AppendChild(resElem2);
                            // Address and mask from getIFDetails are written only when lshw named
                            // the interface.
                            if (IFace != "")
                            {
                                resElem2 = xmlDC.CreateElement("IPAddress");
                                resElem2.SetAttribute("Value", iFaceInfo["IPAddr"].ToString());
                                resElem.AppendChild(resElem2);
                                // The header IP is replaced only when no client IP is configured.
                                // The first interface with an address sets it, later ones keep it.
                                if (drariraFunc.AD_LIN_CLIENTIP == "" && headerElem.GetAttribute("ip") == "") {
                                    headerElem.SetAttribute("ip", iFaceInfo["IPAddr"].ToString());
                                }
                                resElem2 = xmlDC.CreateElement("IPSubnet");
                                resElem2.SetAttribute("Value", iFaceInfo["NetMask"].ToString());
                                resElem.AppendChild(resElem2);
                            }
                            // Several space-separated values become one element each, in file
                            // order; a single value, even "", becomes exactly one element.
                            if (iFaceInfo["DNSSuffixSearch"].ToString().Contains(" "))
                            {
                                string[] dns_suffs = Regex.Split(iFaceInfo["DNSSuffixSearch"].ToString(), " ");
                                foreach (string suff in dns_suffs)
                                {
                                    if (suff != "")
                                    {
                                        resElem2 = xmlDC.CreateElement("DNSDomainSuffixSearchOrder");
                                        resElem2.SetAttribute("Value", suff);
                                        resElem.AppendChild(resElem2);
                                    }
                                }
                            }
                            else
                            {
                                resElem2 = xmlDC.CreateElement("DNSDomainSuffixSearchOrder");
                                resElem2.SetAttribute("Value", iFaceInfo["DNSSuffixSearch"].ToString());
                                resElem.AppendChild(resElem2);
                            }
                            // Same split for the name servers: "X Y" gives two
                            // DNSServerSearchOrder elements.
                            if (iFaceInfo["DNSServer"].ToString().Contains(" "))
                            {
                                string[] dns_servers = Regex.Split(iFaceInfo["DNSServer"].ToString(), " ");
                                foreach (string server in dns_servers)
                                {
                                    if (server != "")
                                    {
                                        resElem2 = xmlDC.CreateElement("DNSServerSearchOrder");
                                        resElem2.SetAttribute("Value", server);
                                        resElem.AppendChild(resElem2);
                                    }
                                }
                            }
                            else
                            {
                                resElem2 = xmlDC.CreateElement("DNSServerSearchOrder");
                                resElem2.SetAttribute("Value", iFaceInfo["DNSServer"].ToString());
                                resElem.AppendChild(resElem2);
                            }

                            // `mListe` counts matching lshw nodes, not interfaces, so the k-th
                            // network node is paired with the k-th line of the interface list.
                            // Nodes beyond the last line get no entry from the list.
                            if ((all_ifs.Count > mListe) && (IFace==""))
                            {
                                // Each entry has the form name;ip;mask as built by getAllIFs:
                                // "eth0;A;24" sets logicalname eth0 and adds IPAddress A and
                                // IPSubnet 24.
                                string iline = all_ifs[mListe].ToString();
                                string[] ifacedata = Regex.Split(iline,";");
                                resElem.SetAttribute("logicalname", ifacedata[0]);
                                if ((ifacedata[1] != "")&&(ifacedata[2]!=""))
                                {
                                    resElem2 = xmlDC.CreateElement("IPAddress");
                                    resElem2.SetAttribute("Value", ifacedata[1]);
                                    resElem.AppendChild(resElem2);

                                    resElem2 = xmlDC.CreateElement("IPSubnet");
                                    resElem2.SetAttribute("Value", ifacedata[2]);
                                    resElem.AppendChild(resElem2);
                                }
                                else
                                {
                                    // An entry without address or mask marks the adapter as
                                    // disabled.
                                    resElem.SetAttribute("IPEnabled", "Falsch");
                                }
                            }
                            else if (iFaceInfo["IPAddr"].ToString() == "")
                            {
                                // Reached when lshw named the interface, or the list has no entry
                                // for this position, and getIFDetails found no address.
                                resElem.SetAttribute("IPEnabled", "Falsch");
                            }
                            mListe++;
                            mainElement.AppendChild(resElem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getNACS>:" + ex.Message, 1);
            }
        }// _getNACS

        /// <summary>
        /// Returns a table with DNSServer, DNSSuffixSearch, DefGW, IPAddr and NetMask. DNS data
        /// come from /etc/resolv.conf and are the same for every interface. The gateway is the
        /// first default route found. Address and mask are looked up only for a non-empty name that
        /// passes IsSafeCmdArg. After an exception the catch returns the keys added so far.
        /// </summary>
        private Hashtable getIFDetails(string if_name)
        {
            Hashtable ifinfo = new Hashtable();
            try
            {
                // Without resolv.conf both DNS keys are "", which _getNACS writes as one empty
                // element each.
                if (File.Exists("/etc/resolv.conf"))
                {
                    string iname = "";
                    string isear = "";
                    ArrayList a = drariraFunc.ReadFile("/etc/resolv.conf", "array");
                    foreach (string line in a)
                    {
                        if (line.Trim() != "")
                        {
                            if (line.StartsWith("search"))
                            {
                                // The offsets skip the keyword and one separator: "search a b"
                                // gives "a b", and the last search line wins. Every "nameserver X"
                                // line appends X plus a space, so two servers give "X Y" after
                                // Trim.
                                isear = line.Substring(7);
                            }
                            if (line.StartsWith("nameserver"))
                            {
                                iname = iname + line.Substring(11) + " ";
                            }
                        }
                    }
                    ifinfo.Add("DNSServer", iname.Trim());
                    ifinfo.Add("DNSSuffixSearch", isear.Trim());
                }
                else
                {
                    ifinfo.Add("DNSServer", "");
                    ifinfo.Add("DNSSuffixSearch", "");
                }

                string defGW = "";

                if (File.Exists("/binoooo/netstat"))
                {
                    string cmdS = drariraFunc.RunCmd("/bin/netstat", "-rn", true);
                    foreach (string lc in Regex.Split(cmdS, "\\n"))
                    {
                        if (lc.Trim() != "")
                        {
                            if (lc.StartsWith("default") | lc.StartsWith("0.0.0.0"))
                            {
                                string[] lc1 = Regex.Split(lc, "\\s+");
                                defGW = lc1[1];
                                break;
                            }
                        }
                    }
                }
                else
                {
                    string cmdS = drariraFunc.RunCmd("ip", "r", true);
                    foreach (string lc in Regex.Split(cmdS, "\\n"))
                    {
                        if (lc.Trim() != "")
                        {
                            if (lc.StartsWith("default") || lc.StartsWith("0.0.0.0"))
                            {
                                string[] lc1 = Regex.Split(lc, "\\s+");
                                defGW = lc1[2];
                                break;
                            }
                        }
                    }
                }
                // DefGW is "" when no default route line was found.
                ifinfo.Add("DefGW", defGW);

                string ipAddr = "", netmask = "";
                // A name that fails IsSafeCmdArg leaves IPAddr and NetMask empty without running
                // any command.
                if (if_name != "" && IsSafeCmdArg(if_name))
                {
                    // Two ifconfig styles are parsed. "inet addr:A  Bcast:B  Mask:M" gives the
                    // address between the first colon and the next space, and the mask after the
                    // last colon. "inet A  netmask M  broadcast B" is matched by the regex. The
                    // first inet line ends the search.
                    if (File.Exists("/sooobin/ifconfig"))
                    {
                        string cmdS = drariraFunc.RunCmd("/sbin/ifconfig", if_name, true);
                        foreach (string lc in Regex.Split(cmdS, "\\n"))
                        {
                            if (lc.Trim() != "")
                            {
                                if ((lc.Trim().StartsWith("inet addr:")) | (lc.Trim().StartsWith("inet Adresse:")))
                                {
                                    int pos = lc.IndexOf(":") + 1;
                                    int pos2 = lc.IndexOf(" ", pos);
                                    ipAddr = lc.Substring(pos, pos2 - pos);
                                    netmask = lc.Trim().Substring(lc.Trim().LastIndexOf(":") + 1);
                                    break;
                                }
                                else if (lc.Trim().StartsWith("inet "))
                                {
                                    Regex reg1 = new Regex("^inet\\s+(.*)\\s+netmask\\s+(.*)\\s+broadcast\\s+(.*)$");
                                    Match m = reg1.Match(lc.Trim());
                                    if (m.Success)
                                    {
                                        ipAddr = m.Groups[1].Value.Trim();
                                        netmask = m.Groups[2].Value.Trim();
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With ip, "inet A/24 brd B scope ..." gives address A and the prefix
                        // length "24" as mask, not a dotted mask. The break leaves only the inner
                        // loop, so a later inet line of the same interface overwrites these values
                        // and the last one listed is kept.
                        string cmdS = drariraFunc.RunCmd("ip", "a show " + if_name, true);
                        foreach (string lc in Regex.Split(cmdS, "\\n"))
                        {
                            if (lc.Trim() != "")
                            {
                                foreach (string lc2 in Regex.Split(lc, "\\n"))
                                {
                                    if (lc2.Trim() != "")
                                    {
                                        if (lc2.Trim().StartsWith("inet "))
                                        {
                                            int pos = lc2.Trim().IndexOf(" ") + 1;
                                            int pos2 = lc2.Trim().IndexOf(" ", pos);
                                            string ip = lc2.Trim().Substring(pos, pos2 - pos);
                                            ipAddr = ip.Split('/')[0];
                                            netmask = ip.Split('/')[1];
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                ifinfo.Add("IPAddr", ipAddr);
                ifinfo.Add("NetMask", netmask);

            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <getIFDetails>:" + ex.Message, 1);
            }
            return ifinfo;
        }//getIFDetails

        /// <summary>
        /// Lists interfaces as "name;ip;mask" strings in the order of the command output, from
        /// ifconfig -a blocks or from ip -br a lines. _getNACS pairs these entries by position with
        /// the network nodes. After an exception the catch returns the entries gathered so far.
        /// </summary>
        private ArrayList getAllIFs()
        {
            ArrayList ifl = new ArrayList();
            try
            {
                if (File.Exists("/soobin/ifconfig"))
                {
                    string cmdS = drariraFunc.RunCmd("/sbin/ifconfig", "-a",true);
                    // The full command output is logged at level 3 before parsing.
                    drariraFunc.write2log(" OUTPUT von </sbin/ifconfig -a>:\n\n" + cmdS,3);
                    // ifconfig prints one block per interface, separated by a blank line. The name
                    // is the first line up to its first space, and an interface without an inet
                    // line gets an empty address and mask.
                    foreach (string lw in Regex.Split(cmdS, "\\n\\n"))
                    {
                        if (lw.Trim() != "")
                        {
                            string ipAddr = "", netmask = "";
                            string if_name = "";
                            bool first = true;
                            foreach (string lc in Regex.Split(lw, "\\n"))
                            {
                                if (lc.Trim() != "")
                                {
                                    if (first)
                                    {
                                        first = false;
                                        if_name = lc.Substring(0, lc.IndexOf(" "));
                                    }
                                    if ((lc.Trim().StartsWith("inet addr:")) | (lc.Trim().StartsWith("inet Adresse:")))
                                    {
                                        int pos = lc.IndexOf(":") + 1;
                                        int pos2 = lc.IndexOf(" ", pos);
                                        ipAddr = lc.Substring(pos, pos2 - pos);
                                        netmask = lc.Trim().Substring(lc.Trim().LastIndexOf(":") + 1);
                                        break;
                                    }
                                }
                            }
                            ifl.Add(if_name + ";" + ipAddr + ";" + netmask);
                        }
                    }//foreach lw

                }
                else
                {
                    //ip -br a
                    /*Name             UP/DOWN  IP-Address/prefix */

                    string cmdS = drariraFunc.RunCmd("ip", "-br a",true);
                    drariraFunc.write2log(" OUTPUT von <ip -br a>:\n\n" + cmdS,3);

                    //calling regex : 1 = name ; 3 = ip/prefix
                    string regEx = "^([a-zA-Z0-9]+)\\s+([a-zA-Z]+)\\s+(.*)";
                    // Group 1 is the name (letters and digits only), group 2 the state word, group
                    // 3 the rest. A name with other characters, such as '@' or '-', does not match
                    // at the anchor and its line is skipped. So is a line with only name and
                    // state, because the trimmed line has no whitespace after the state.
                    Regex r2 = new Regex(regEx);

                    foreach (string lw in Regex.Split(cmdS, "\\n"))
                    {
                        if (lw.Trim() != "")
                        {
                            /* e.g.: not connected ethernet interface 
                             * enp2s0   DOWN
                             */
                            MatchCollection mc2 = r2.Matches(lw.Trim());
                            if (mc2.Count > 0)
                            {
                                /* enp2s0 UP      172.18.2.79/16 */
                                string ip_nm = mc2[0].Groups[3].Value.Trim();
                                // Only the first space-separated address is used: "eth0 UP A/16
                                // B/64" gives ip A and mask "16". An address without '/' makes
                                // index 1 throw, and the catch ends the listing.
                                string if_ip = ip_nm.Split(' ')[0].Split('/')[0];//remove any non decimal numbers like link/ether from the result
                                string if_nm = ip_nm.Split(' ')[0].Split('/')[1];
                                string if_name = mc2[0].Groups[1].Value.Trim();

                                ifl.Add(if_name + ";" + if_ip + ";" + if_nm);
                            }
                        }// lw nit empty
                    }//foreach lw
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <getAllIFs>:" + ex.Message, 1);
            }
            return ifl;
        }//getAllIFs()

        /// <summary>
        /// Called by ParseLSHW only when IGEL_SCAN_MODE is 1. Reads /config/Xserver/monitor-info
        /// through GetMonitors and writes one HW_MONITOR per monitor. Keys read with ?. may be
        /// missing and then give empty text. Every other key must exist, because a missing one
        /// throws and the catch ends the loop, leaving later monitors out.
        /// </summary>
        private void _getMONITORS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            string monitor_infos = "/config/Xserver/monitor-info";
            try
            {
                if (File.Exists(monitor_infos))
                {
                    List<Hashtable> la = GetMonitors(monitor_infos);
                    if (la.Count > 0)
                    {
                        for (int i = 0; i < la.Count; i++)
                        {
                            XmlElement resElem = xmlDC.CreateElement("HW_MONITOR");
                            // The XRANDR output name becomes MonitorType; the EDID fields fill
                            // name, resolution, ids and manufacturer.
                            resElem.SetAttribute("MonitorType", la[i]["XRANDR_OUTPUT_NAME"].ToString());
                            resElem.SetAttribute("DeviceName", la[i]["EDID_MONITOR_NAME"].ToString());
                            resElem.SetAttribute("ScreenHeight", la[i]["EDID_RESOLUTION_VERTICAL"].ToString());
                            resElem.SetAttribute("ScreenWidth", la[i]["EDID_RESOLUTION_HORIZONTAL"].ToString());
                            resElem.SetAttribute("ManufacturerID", la[i]["EDID_MANUFACTURER_ID"].ToString());
                            resElem.SetAttribute("DeviceID", la[i]["EDID_PRODUCT_ID"].ToString());
                            resElem.SetAttribute("ManufacturerDescription", la[i]["EDID_MANUFACTURER_NAME"].ToString());

                            // PowerMngmt joins the supported modes with '/': active off and
                            // standby give "Active off/standby". Without active off the text
                            // starts with a slash, e.g. "/suspend"; no supported mode gives "".
                            string pwMn = "";
                            if (la[i]["EDID_SUPPORT_ACTIVE_OFF"].ToString() == "1")
                            {
                                pwMn = "Active off";
                            }
                            if (la[i]["EDID_SUPPORT_SUSPEND"].ToString() == "1")
                            {
                                pwMn = pwMn + "/suspend";
                            }
                            if (la[i]["EDID_SUPPORT_STANDBY"].ToString() == "1")
                            {
                                pwMn = pwMn + "/standby";
                            }
                            if (la[i]["EDID_SUPPORT_DEFAULT_GTF"].ToString() == "1")
                            {
                                pwMn = pwMn + "/default GTF";
                            }
                            resElem.SetAttribute("PowerMngmt", pwMn);
                            resElem.SetAttribute("ScreenSize", la[i]["EDID_SIZE_HORIZONTAL_MM"]?.ToString() + " x " + la[i]["EDID_SIZE_VERTICAL_MM"]?.ToString() + " mm");
                            // EDID_VIDEO_INPUT_DIGITAL "1" gives Digital; any other value gives
                            // Analog.
                            if (la[i]["EDID_VIDEO_INPUT_DIGITAL"].ToString() == "1")
                            {
                                resElem.SetAttribute("InputSignal", "Digital");
                            }
                            else
                            {
                                resElem.SetAttribute("InputSignal", "Analog");
                            }
                            // Week and year are joined with '/'; missing keys leave their side
                            // empty, so the text can be just "/".
                            resElem.SetAttribute("ManufactureDate", la[i]["EDID_WEEK_OF_MANUFACTURE"]?.ToString() + "/" + la[i]["EDID_YEAR_OF_MANUFACTURE"]?.ToString());
                            resElem.SetAttribute("DisplayTyp", la[i]["EDID_DISPLAY_TYPE"].ToString());
                            resElem.SetAttribute("SerialNumber", la[i]["EDID_MONITOR_SERIAL_NUMBER"].ToString());

                            mainElement.AppendChild(resElem);
                        }
                    }//if la still has entries
                    else
                    {
                        drariraFunc.write2log("WARN in <_getMONITORS>: "+monitor_infos+" - file ist zwar vorhanden, scheint aber leer zu sein! Kein Monitor ist derzeit angeschlossen?", 0);
                    }

                }
                else
                {
                    drariraFunc.write2log("WARN in <_getMONITORS>: "+monitor_infos+" - file ist auf Ihrem System nicht vorhanden!", 0);
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getMONITORS>:" + ex.Message, 1);
            }
        }// _getMONITORS

        /// <summary>
        /// Parses the reply listing the activated services. The first
        /// &lt;vlist&gt;...&lt;/vlist&gt; pair must lie on one line, because '.' does not cross
        /// line breaks. It holds names in square brackets: "&lt;vlist&gt;[a][b]&lt;/vlist&gt;"
        /// yields entries a and b. Each entry stores a display name read with vget.
        /// </summary>
        private static List<Hashtable> GetIGELServices(string input_fn)
        {
            string pat1 = "<vlist>(.*?)<\\/vlist>";
            string pat2 = @"\[(.*?)\]";
            List<Hashtable> ret = new List<Hashtable>();

            try
            {
                MatchCollection mc2 = System.Text.RegularExpressions.Regex.Matches(input_fn, pat1);
                if (mc2.Count > 0)
                {
                    Match m = mc2[0];
                    MatchCollection mc3 = System.Text.RegularExpressions.Regex.Matches(m.Groups[1].ToString(), pat2);
                    if (mc3.Count > 0)
                    {
                        foreach (Match m2 in mc3)
                        {
                            Hashtable h = new Hashtable();
                            // name holds the regex Group object itself; later ToString calls on it
                            // yield the matched text.
                            h["name"] = m2.Groups[1];
                            string vg_run_str = "services." + m2.Groups[1]?.ToString() + ".name.displayname[en_us]";
                            // vget is queried with services.NAME.name.displayname[en_us]. A name
                            // failing IsSafeCmdArg is not passed to vget and, like a reply
                            // starting with "Error", gets "(value not found)"; other replies are
                            // trimmed.
                            string p = IsSafeCmdArg(m2.Groups[1].ToString()) ? drariraFunc.RunCmd("/bin/vget", vg_run_str,true) : "Error";
                            if (p.StartsWith("Error"))
                            {
                                h["displayname"] = "(value not found)";
                            }
                            else
                            {
                                h["displayname"] = p.Trim();
                            }
                            ret.Add(h);
                        }//foreach m2
                    }
                }
            }
            catch(Exception ex)
            {
                drariraFunc.write2log("ERROR in <GetIGELServices>:" + ex.Message, 1);
            }
            return ret;
        }

        /// <summary>
        /// Reads firmware.inf into one table per [PART] section. Lines before the first [PART] are
        /// ignored. Every following line is split at '=' into key and value, with quotes removed.
        /// Each later [PART] closes the current record, and the last record is added after the
        /// loop. A line without '=', an empty one included, throws, and the catch returns only the
        /// records already closed.
        /// </summary>
        private static List<Hashtable> GetIGELSoftware(string input_fn)
        {

            List<Hashtable> ret = new List<Hashtable>();
            try
            {

                string[] lai = System.IO.File.ReadAllLines(input_fn);
                char splitChar = '=';
                bool ParseSystem = false;
                bool RecordRead = false;
                Hashtable h = new Hashtable();
                foreach (string line in lai)
                {
                    // RecordRead keeps the first [PART] header from adding an empty table.
                    if (line.StartsWith("[PART]"))
                    {
                        ParseSystem = true;
                        if (RecordRead)
                        {
                            ret.Add(h);
                            h = new Hashtable();
                        }
                        continue;
                    }
                    else if (ParseSystem && (!line.StartsWith("[PART]")))
                    {

                        string[] li2 = line.Split(splitChar);
                        // Only the text between the first and second '=' is kept: name="x" stores
                        // key name with value x.
                        h[li2[0]] = li2[1].Replace("\"", "");

                        RecordRead = true;
                    }
                }
                if (ParseSystem & RecordRead)
                {
                    ret.Add(h);
                }

            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <GetIGELSoftware>:" + ex.Message, 1);
            }
            return ret;
        }

        /// <summary>
        /// Reads monitor-info. NUMBER_OF_MONITORS=N gives the count. For each index i, every line
        /// containing "_i_" is stored with that marker reduced to "_": "XRANDR_0_OUTPUT_NAME=x"
        /// becomes key XRANDR_OUTPUT_NAME for monitor 0. Without the count line nrmons stays 0 and
        /// the list is empty. Every line is logged once per monitor.
        /// </summary>
        private static List<Hashtable> GetMonitors(string monitor_infos)
        {
            List<Hashtable> ret = new List<Hashtable>();
            try
            {
                int nrmons = 0;
                string[] lai = System.IO.File.ReadAllLines(monitor_infos);
                char splitChar = '=';
                foreach(string l in lai)
                {
                    if(l.StartsWith("NUMBER_OF_MONITORS"))
                    {
                         string[] li2 = l.Split(splitChar);
                         // int.Parse needs a plain integer after '='; a quoted or empty value
                         // throws, and the catch returns the still empty list.
                         nrmons = int.Parse(li2[1]);
                         break;
                    }
                }
                drariraFunc.write2log("   MONITORS-FILE     :\t"+monitor_infos, 2);
                for (int i = 0; i < (nrmons); i++)
                {
                    Hashtable h = new Hashtable();
                    foreach(string line in lai)
                    {
                        drariraFunc.write2log(line,2);
                        // The marker has underscores on both sides, so index 1 does not match
                        // "_11_".
                        if( line.Contains("_"+i.ToString()+"_") )
                        {
                          string[] li2 = line.Split(splitChar);
                          string key = li2[0].Replace("_"+i.ToString()+"_","_");
                          h[key] = li2[1].Replace("\"", "");
                        }
                    }
                    ret.Add(h);
                }

                
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <GetMonitors>:" + ex.Message, 1);
            }
            return ret;
        }

        /// <summary>
        /// Runs RunCmdIGEL and goes on only when the trimmed reply starts with "ACK".
        /// getVersionForFeatures matches the services from GetIGELServices against the release-note
        /// entries. Then one SW_IGEL_FEATURE element per service is written.
        /// </summary>
        private void _getIGELFEATURES(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC, ref List<Hashtable> FWInfosList)
        {
            try
            {
                XmlElement resElem;
                string f = drariraFunc.RunCmdIGEL();

                if ((f.Trim()).StartsWith("ACK"))
                {
                    List<Hashtable> serviceList = GetIGELServices(f.Trim());
                    getVersionForFeatures(ref serviceList, ref FWInfosList);
                    if (serviceList.Count > 0)
                    {
                        for (int i = 0; i < serviceList.Count; i++)
                        {
                            resElem = xmlDC.CreateElement("SW_IGEL_FEATURE");
                            resElem.SetAttribute("Name", serviceList[i]["name"].ToString());
                            resElem.SetAttribute("Description", serviceList[i]["displayname"].ToString());
                            // version exists only when getVersionForFeatures found a matching note
                            // entry.
                            if (serviceList[i].ContainsKey("version"))
                            {
                                resElem.SetAttribute("Version", serviceList[i]["version"].ToString());
                            }
                            mainElement.AppendChild(resElem);
                        }//for i
                    }
                    else
                    {
                        drariraFunc.write2log("WARN in <_getIGELFEATURES>: Features-Liste ist leer?!", 0);
                    }

                }
                else
                {
                    drariraFunc.write2log("WARN in <_getIGELFEATURES>: getactivatedservices lieferte unbrauchbares Ergebnis zurück:[" + f + "]", 0);
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getIGELFEATURES>:" + ex.Message, 1);
            }
        }//_getIGELFEATURES

        /// <summary>
        /// Writes one PRODUCT element per [PART] record of /etc/firmware.inf, after
        /// getVersionForProduct has copied matching release-note versions into the records. Returns
        /// "(unknown)" when the method completes, and "" after an exception outside the per-record
        /// try.
        /// </summary>
        private string _getIGELSOFTWARE(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC, ref List<Hashtable> FWInfosList)
        {
            XmlElement resElem;
            string ret = "";
            try
            {
                
                string t = "/etc/firmware.inf";
                if (File.Exists(t))
                {
                    List<Hashtable> softwareList = GetIGELSoftware(t);
                    getVersionForProduct(ref softwareList, ref FWInfosList);

                    if (softwareList.Count > 0)
                    {
                        drariraFunc.write2log("DEBUG in <_getIGELSoftware>: Count of PRODUCTs < " + softwareList.Count.ToString() + " >", 3);
                        for (int i = 0; i < softwareList.Count; i++)
                        {
                            resElem = xmlDC.CreateElement("PRODUCT");
                            // name must exist in every record. This line is outside the inner try,
                            // so a missing key ends the whole method through the outer catch.
                            resElem.SetAttribute("Name", softwareList[i]["name"].ToString());
                            try
                            {
                                // Display name preference: a non-empty de_DE name, else a
                                // non-empty en_US name, else name. Without a de_DE key, en_US is
                                // taken even when empty, and "" is used when that key is missing
                                // too.
                                if (softwareList[i].ContainsKey("displayname:de_DE"))
                                {
                                    if (softwareList[i]["displayname:de_DE"].ToString() != "")
                                    {
                                        resElem.SetAttribute("DisplayName", softwareList[i]["displayname:de_DE"].ToString());
                                    }
                                    else
                                    {
                                        if (softwareList[i].ContainsKey("displayname:en_US"))
                                        {
                                            if (softwareList[i]["displayname:en_US"].ToString() != "")
                                            {
                                                resElem.SetAttribute("DisplayName", softwareList[i]["displayname:en_US"].ToString());
                                            }
                                            else
                                            {
                                                resElem.SetAttribute("DisplayName", softwareList[i]["name"].ToString());
                                            }
                                        }
                                        else
                                        {
                                            resElem.SetAttribute("DisplayName", softwareList[i]["name"].ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    if (softwareList[i].ContainsKey("displayname:en_US"))
                                    {
                                        resElem.SetAttribute("DisplayName", softwareList[i]["displayname:en_US"].ToString());
                                    }
                                    else
                                    {
                                        resElem.SetAttribute("DisplayName", "");
                                    }
                                }
                                if (softwareList[i].ContainsKey("version"))
                                {
                                    resElem.SetAttribute("Version", softwareList[i]["version"].ToString());
                                }
                                if (softwareList[i].ContainsKey("type"))
                                {
                                    resElem.SetAttribute("Type", softwareList[i]["type"].ToString());
                                }
                                if (softwareList[i].ContainsKey("mountpoint"))
                                {
                                    resElem.SetAttribute("Mountpoint", softwareList[i]["mountpoint"].ToString());
                                }
                                // The raw firmware.inf keys type, mountpoint, dispensablname and
                                // hash become attributes when present.
                                if (softwareList[i].ContainsKey("dispensablname"))
                                {
                                    resElem.SetAttribute("Dispensable", softwareList[i]["dispensablname"].ToString());
                                }


                                if (softwareList[i].ContainsKey("hash"))
                                {
                                    resElem.SetAttribute("Hash", softwareList[i]["hash"].ToString());
                                }

                            }
                            catch (Exception ex)
                            {
                                drariraFunc.write2log("ERROR in <_getIGELSoftware><for >:" + ex.Message, 1);
                            }
                            // The element is appended even when the inner try failed part way,
                            // with the attributes set up to that point.
                            mainElement.AppendChild(resElem);
                        }
                    }
                    else
                    {
                        drariraFunc.write2log("WARN in <_getIGELSoftware>: /etc/firmware.inf - file ist auf Ihrem System zwar vorhanden, scheint aber leer/ungültig zu sein!", 0);
                    }
                }
                else
                {
                    drariraFunc.write2log("WARN in <_getIGELSoftware>: /etc/firmware.inf - file ist auf Ihrem System nicht vorhanden!", 0);
                }
                // No install date is read here; "(unknown)" is returned whenever the code above
                // completed.
                ret = "(unknown)";

            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getIGELSoftware>:" + ex.Message, 1);
            }
            return ret;
        }//_getIGELSOFT


        /// <summary>
        /// For each release-note entry (outer loop) and each service, copies the entry's version to
        /// the service when the names match, ignoring case. Later note entries overwrite earlier
        /// ones, so the last match wins. An empty name or display name is contained in every
        /// string, so such a service matches every entry.
        /// </summary>
        public static void getVersionForFeatures(ref List<Hashtable> swList, ref List<Hashtable> fwList)
        {
            for (int i = 0; i < fwList.Count; i++)
            {
                string fw_name = fwList[i]["name"].ToString().ToLower();
                for (int j = 0; j < swList.Count; j++)
                {
                    string f_name = swList[j]["name"].ToString().ToLower().Replace("_", " ");
                    string df_name = swList[j]["displayname"].ToString().ToLower();
                    // Matches when the note name contains the service name (underscores as spaces)
                    // or its display name, or the display name contains the note name. Example:
                    // service "rdp_rdesktop" is compared as "rdp rdesktop". The single | evaluates
                    // all three tests.
                    if (fw_name.Contains(f_name) | fw_name.Contains(df_name) | df_name.Contains(fw_name))
                    {
                        swList[j]["version"] = fwList[i]["version"];
                    }
                    else
                    {
                        // The fallback pairs link service names to note-name prefixes. ica_client
                        // is compared in its raw lower-case form, the others without underscores.
                        // Each test is independent, so one note entry can satisfy more than one
                        // pair.
                        if ((swList[j]["name"].ToString().ToLower() == "ica_client") & fw_name.StartsWith("citrix receiver"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name == "citrix xen") & fw_name.StartsWith("citrix hdx"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name.StartsWith("fabulatech")) & fw_name.StartsWith("fabulatech"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name.Contains("firefox")) & fw_name.Contains("firefox"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name.Contains("oracle jre")) & fw_name.StartsWith("oracle jre"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name == "mplayer") & fw_name.StartsWith("totem"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name == "twox client") & fw_name.StartsWith("parallels"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name == "rdp rdesktop") & fw_name.StartsWith("igel rdp"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name == "redhat spice") & fw_name.StartsWith("remote viewer"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name =="vmware vdm") & fw_name.StartsWith("vmware horizon"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name.Contains("thinprint")) & fw_name.StartsWith("thinprint"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                    }
                }//for j
            }// for i
        }//getVersionForFeatures()

        /// <summary>
        /// Same matching as getVersionForFeatures for firmware.inf records, using the record's name
        /// unchanged and its en_US display name. The block comment lists which short names
        /// correspond to which note names.
        /// </summary>
        public static void getVersionForProduct(ref List<Hashtable> swList, ref List<Hashtable> fwList)
        {
            /*
             Mapping IGEL sw - firmware.inf-sw-names
            ident     ->         displayname(firmware.inf)
            acroread  ->         AdobeReader
            ica       ->         Citrix Receiver	
            nxc       ->         NX Client	
            rdp       ->         IGEL RDP Client 2
            spice     ->         Red Hat Enterprise Virtualization

            Mapping in Firmwarebeschreibungen der IGEL website
              Version(IGEL) -> version(firmware-beschreibung)
            acroread     ->	Adobe Acrobat Reader
            ica0910      ->	Citrix Receiver
            mplayer2     ->	Totem Player
            rdp          ->	IGEL RDP Client
            rhev igel    ->	Red Hat Enterprise Virtualization
            */

            for (int i = 0; i < fwList.Count; i++)
            {
                string fw_name = fwList[i]["name"].ToString().ToLower();
                for (int j = 0; j < swList.Count; j++)
                {
                    string f_name = swList[j]["name"].ToString().ToLower();
                    string df_name = "";
                    if (swList[j].ContainsKey("displayname:en_US"))
                    {
                        df_name=swList[j]["displayname:en_US"].ToString().ToLower().Trim();
                    }
                    // Skips before any test, so a record without a non-empty en_US display name
                    // never gets a version, not even through the fallback pairs.
                    if( df_name == "" )
                    { 
                        continue; 
                    }
                    if (fw_name.Contains(f_name) | fw_name.Contains(df_name) | df_name.Contains(fw_name))
                    {
                    swList[j]["version"] = fwList[i]["version"];
                    }
                    else
                    {
                        if ((f_name == "ica") & fw_name.StartsWith("citrix receiver"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if (f_name == "nxc" & fw_name.StartsWith("nx client"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if (f_name == "rdp" & fw_name.StartsWith("igel rdp"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name == "spice") & (fw_name.Contains("enterprise virtualization")))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                        if ((f_name=="xen") & fw_name.StartsWith("citrix hdx"))
                        {
                            swList[j]["version"] = fwList[i]["version"];
                        }
                    }
                }//for j
            }// for i
        }//GetVersionForSW()

        /// <summary>
        /// Extracts name and version pairs from the release-notes file. Only lines after "Clients:"
        /// and before "Dictation:" are read, and of those only lines that start with '-' after
        /// trimming. There is no catch here, so a read error propagates to the caller. version
        /// holds the regex Group object, and ToString on it yields the matched text.
        /// </summary>
        public static List<Hashtable> ParseFWFile(string input_fn)
        {
            // read the config file content
            string[] lai = System.IO.File.ReadAllLines(input_fn);
            string p1 = "^(.*?) (\\d+.*?)$";
            // p2 expects "- name version extra": "- Foo Bar 1.2 (x)" gives name "Foo Bar (x)" and
            // version "1.2". p1 is the fallback for lines ending right after the version: "- Foo
            // 2.0" gives name "Foo" and version "2.0". Substring(1) removes the leading dash.
            string p2 = "^(.*?) ([\\d|\\.]+) (.*?)$";

            List<Hashtable> ret = new List<Hashtable>();

            bool parseClients = false;
            // get the mappings
            foreach (string line in lai)
            {
                if( line.StartsWith("Clients:") )
                {
                    parseClients = true;
                }
                else if( parseClients && (! line.StartsWith("Clients:")) )
                {
                    if (line.Trim().StartsWith("-"))
                    {
                        Hashtable h = new Hashtable();
                        bool add2h = false;
                        MatchCollection mc2 = System.Text.RegularExpressions.Regex.Matches(line.Trim(), p2);
                        if (mc2.Count > 0)
                        {
                            Match m = mc2[0];
                            add2h = true;
                            h["name"] = (m.Groups[1].ToString().Substring(1)).Trim() + " " + m.Groups[3]?.ToString();//remove the first dash
                            h["version"] = m.Groups[2];
                        }
                        else
                        {
                            MatchCollection mc = System.Text.RegularExpressions.Regex.Matches(line.Trim(), p1);
                            if (mc.Count > 0)
                            {
                                Match m = mc[0];
                                h["name"] = (m.Groups[1].ToString().Substring(1)).Trim();//remove the first dash
                                h["version"] = m.Groups[2];
                                add2h = true;
                            }
                        }
                        if (add2h)
                        {
                            ret.Add(h);
                        }
                    }//if sw line
                }
                // Checked after the line was handled; the "Dictation:" line itself starts no entry
                // and ends the loop.
                if( line.StartsWith("Dictation:") )
                {
                    parseClients = false;
                    break;
                }
            }//for each line
            return ret;
        }//ParseFWFile

        /// <summary>
        /// Lists installed packages with rpm, or with dpkg-query when /usr/bin/dpkg-query exists or
        /// answers a --version probe. One query prints every package as values separated by ":::"
        /// and ended by "@@@", and each record becomes a PRODUCT element. Returns the earliest rpm
        /// INSTALLTIME as OS install date, "(unknown)" for dpkg, or "" after an error.
        /// </summary>
        private string _getSOFTWARE(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            XmlElement resElem;
            DateTime basetime = new DateTime(1970, 1, 1, 0, 0, 0);
            ArrayList ibt = new ArrayList();
            string ret = "";
            try
            {
                string cmd = "rpm";
                int deb = 0;
                string cmd_param = "-qa --queryformat {0}";
                // Positions matter: the switch below reads field i as tags[i]. deb_tags keeps the
                // same order, so both tools fill the same attributes.
                string[] tags = { "NAME",
                                  "VERSION",
                                  "RELEASE",
                                  "INSTALLTIME",
                                  "GROUP",
                                  "SIZE",
                                  "PACKAGER",
                                  "URL",
                                  "SUMMARY",
                                  "VENDOR",
                                  "BUILDTIME:date",
                                  "LICENSE",
                                  "DISTRIBUTION",
                                  "DESCRIPTION",
                                  "ARCH",
                                  "FILENAMES",
                                  "SIGMD5"};
                string[] deb_tags = { "Package",
                                      "Version",
                                      "Revision",
                                      "INSTALLTIME",
                                      "Section",
                                      "Size",
                                      "Maintainer",
                                      "Homepage",
                                      "SUMMARY",
                                      "VENDOR",
                                      "BUILDTIME:date",
                                      "LICENSE",
                                      "DISTRIBUTION",
                                      "Description",
                                      "Architecture",
                                      "Filename",
                                      "MD5sum" };

                // dpkg-query is chosen whenever its file exists, even when rpm is present too.
                if (File.Exists("/usr/bin/dpkg-query"))
                {
                    /* lets check for debian*/
                    deb = 1;
                    cmd = "dpkg-query";
                    cmd_param = "-W -f={0}";
                    tags = deb_tags;
                }
                else
                {
                    // Both file checks failed, so the tools are probed by exit code. dpkg-query is
                    // used only if rpm --version fails and dpkg-query --version returns 0.
                    if (!File.Exists("/bin/rpm"))
                    {
                        drariraFunc.write2log("WARN in <_getSOFTWARE>: Weder /usr/bin/dpkg-query noch /bin/rpm sind auf Ihrem System vorhanden!", 0);
                        /* lets check just in case somebody has flipped the order to assist getting the right info */

                        deb = drariraFunc.RunCmdAndGetExitcode("rpm", "--version"); //ist meist immer (auch auf debian system) ein exec file vorhanden und da dieses (rpm|dpkg) meist direct exit call absetzt, lässt sich prüfen ob der exec file ausgeführt werden kann
                        if (deb != 0)
                        {
                            int dpkg_test = drariraFunc.RunCmdAndGetExitcode("dpkg-query", "--version");
                            if (dpkg_test == 0)
                            {
                                deb = 1;
                                cmd = "dpkg-query";
                                cmd_param = "-W -f={0}";
                                tags = deb_tags;
                            }
                        }
                    }
                }
                // Builds the format string in single quotes. For rpm it is
                // '%{NAME}:::%{VERSION}:::...:::@@@', for dpkg
                // '${Package}:::${Version}:::...:::@@@'. string.Format then puts it in place of
                // {0} in cmd_param.
                string tmd = "'";
                foreach (string t in tags)
                {
                    if (deb == 0)
                        tmd += "%{" + t + "}:::";
                    else
                        tmd += "${" + t + "}:::";
                }
                tmd += "@@@'";

                drariraFunc.write2log(" <_getSOFTWARE>< - CMD>: " + cmd,3);
                drariraFunc.write2log(" <_getSOFTWARE>< - PARAMS>: " + cmd_param,3);
                drariraFunc.write2log(" <_getSOFTWARE>< - TAGS>: " + tmd,3);

                // All packages come from one command call, and its whole text is split here.
                string cmdS = drariraFunc.RunCmd(cmd, string.Format(cmd_param, tmd), true);
                // Every record ends with "@@@", so the piece after the last one is empty. It
                // yields an element without attributes, which the HasAttributes check drops.
                string[] split = Regex.Split(cmdS, "@@@");
               
                foreach (string filezeile in split)
                {
                    string[] pFields = Regex.Split(filezeile, ":::");
                    if (pFields.Length == 0)
                    {
                        continue;
                    }
                    resElem = xmlDC.CreateElement("PRODUCT");
                    string caption = "";
                    for (int i = 0; i < pFields.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                if (pFields[0].Trim()!="")
                                {
                                    resElem.SetAttribute("Name", pFields[0].Trim());
                                    // Caption joins name, version and release with '-': "pkg",
                                    // "1.0" and "2" give "pkg-1.0-2".
                                    caption= pFields[0].Trim() + "-";
                                }
                                break;
                            case 1:
                                if (pFields[1].Trim() != "")
                                {
                                    resElem.SetAttribute("Version", pFields[1].Trim());
                                    caption = caption + pFields[1].Trim() + "-";
                                }
                                break;
                            case 2:
                                if (pFields[2].Trim() != "")
                                {
                                    resElem.SetAttribute("release", pFields[2].Trim());
                                    caption += pFields[2].Trim();
                                }
                                break;
                            case 3:
                                if (pFields[3].Trim() != "")
                                {
                                    // INSTALLTIME is seconds since the Unix epoch, and the raw
                                    // string is also kept in ibt for the OS install date. A
                                    // non-numeric value throws and ends the whole listing through
                                    // the catch.
                                    long tLong = Convert.ToInt64(pFields[3].Trim());
                                    DateTime t0Time = basetime.AddSeconds(tLong);
                                    string t0Str = drariraFunc.getShortTimeStamp(t0Time);
                                    ibt.Add(pFields[3].Trim());
                                    resElem.SetAttribute("InstallDate", t0Str);
                                }
                                break;
                            case 4:
                                if (pFields[4].Trim() != "")
                                    resElem.SetAttribute("group", pFields[4].Trim());
                                break;
                            case 5:
                                if (pFields[5].Trim() != "")
                                    resElem.SetAttribute("size", pFields[5].Trim());
                                break;
                            case 6:
                                if (pFields[6].Trim() != "")
                                    resElem.SetAttribute("packager", pFields[6].Trim());
                                break;
                            case 7:
                                if (pFields[7].Trim() != "")
                                    resElem.SetAttribute("url", pFields[7].Trim());
                                break;
                            case 8:
                                if (pFields[8].Trim() != "")
                                {
                                    // For rpm, SUMMARY at position 8 becomes Description; for dpkg
                                    // position 8 is ignored and the description comes from
                                    // position 13.
                                    if (deb == 0)
                                        resElem.SetAttribute("Description", pFields[8].Trim());
                                }
                                break;
                            case 9:
                                if (pFields[9].Trim() != "")
                                    resElem.SetAttribute("Vendor", pFields[9].Trim());
                                break;
                            case 10:
                                if (pFields[10].Trim() != "")
                                    resElem.SetAttribute("buildtime", pFields[10].Trim());
                                break;
                            case 11:
                                if (pFields[11].Trim() != "")
                                    resElem.SetAttribute("license", pFields[11].Trim());
                                break;
                            case 12:
                                if (pFields[12].Trim() != "")
                                    resElem.SetAttribute("distribution", pFields[12].Trim());
                                break;
                            case 13:
                                if (deb != 0)
                                {
                                    if (pFields[13].Trim() != "")
                                    {
                                        string des = pFields[13].Trim();
                                        // The dpkg description is split at Environment.NewLine;
                                        // its first non-empty line becomes Description and the
                                        // whole text description_full.
                                        string[] desArr = des.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                                        string des2 = desArr[0];
                                        resElem.SetAttribute("Description", des2);
                                        resElem.SetAttribute("description_full", des);
                                    }
                                }
                                break;
                            case 14:
                                if (pFields[14].Trim() != "")
                                    resElem.SetAttribute("arch", pFields[14].Trim());
                                break;
                            case 15:
                                if (pFields[15].Trim() != "")
                                    resElem.SetAttribute("filenames", pFields[15].Trim());
                                break;
                            case 16:
                                if (pFields[16].Trim() != "")
                                    resElem.SetAttribute("md5signature", pFields[16].Trim());
                                break;
                        }//switch
                    }//for pFields
                    if (resElem.HasAttributes)
                    {
                        resElem.SetAttribute("Caption", caption);
                        mainElement.AppendChild(resElem);
                    }
                }//foreach line
                if (deb==0)
                {
                    // ArrayList.Sort orders the collected strings, and the first one becomes the
                    // install date. When no install time was collected, ibt[0] throws, the catch
                    // logs it, and "" is returned.
                    ibt.Sort();
                    long tLong = Convert.ToInt64(ibt[0].ToString());
                    DateTime t0Time = basetime.AddSeconds(tLong);
                    ret = drariraFunc.getShortTimeStamp(t0Time);
                }
                else
                {
                    ret = "(unknown)";
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getSOFTWARE>:" + ex.Message, 1);
            }
            return ret;
        } // _getSOFTWARE

        /// <summary>
        /// Writes one SMBIOS element with fixed values; nothing is read from lshw.
        /// </summary>
        private void _getSMBIOSES(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                XmlElement resElem = xmlDC.CreateElement("SMBIOS");
                resElem.SetAttribute("Active", "Wahr");
                resElem.SetAttribute("InstanceName", "SMBiosData");
                resElem.SetAttribute("DmiRevision", "2.5");
                resElem.SetAttribute("Version", "");
                resElem.SetAttribute("SMBiosData", "");
                resElem.SetAttribute("SmbiosMajorVersion", "");
                resElem.SetAttribute("SmbiosMinorVersion", "");
                mainElement.AppendChild(resElem);
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getSMBIOSES>:" + ex.Message, 1);
            }
        }// _getSMBIOSES


        /// <summary>
        /// Reads a root element named node, like _getCSYSTEMS, and copies its vendor, product,
        /// description, version and serial. The chassis entry of its configuration list gives
        /// chassis_type and a ChassisTypes child.
        /// </summary>
        private void _getCHASSIS(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int u, nConfs;
                XmlElement resElem = xmlDC.CreateElement("CHASSIS");
                XmlElement cTypes;
                XmlNodeList docNodeList = lshwDoc.ChildNodes;
                for (int i = 0; i < docNodeList.Count; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    if (t0Node.Name == "node")
                    {
                        XmlNodeList t0Childs = t0Node.ChildNodes;
                        for (int j = 0; j < t0Childs.Count; j++)
                        {
                            if (t0Childs.Item(j).Name == "node")
                            {
                                continue;
                            }
                            switch (t0Childs.Item(j).Name)
                            {
                                case "vendor":
                                    resElem.SetAttribute("Manufacturer", t0Childs.Item(j).InnerText);
                                    break;
                                case "product":
                                    resElem.SetAttribute("Model", t0Childs.Item(j).InnerText);
                                    break;
                                case "description":
                                    resElem.SetAttribute("Description", t0Childs.Item(j).InnerText);
                                    resElem.SetAttribute("Caption", t0Childs.Item(j).InnerText);
                                    resElem.SetAttribute("Name", t0Childs.Item(j).InnerText);
                                    break;
                                case "version":
                                    resElem.SetAttribute("Version", t0Childs.Item(j).InnerText);
                                    break;
                                case "serial":
                                    resElem.SetAttribute("SerialNumber", t0Childs.Item(j).InnerText);
                                    break;
                                case "configuration":
                                    XmlNodeList confNodes = t0Childs.Item(j).ChildNodes;
                                    nConfs = confNodes.Count;
                                    for (u = 0; u < nConfs; u++)
                                    {
                                        XmlNode qNode = confNodes.Item(u);
                                        XmlAttributeCollection attrC = qNode.Attributes;
                                        bool found = false;
                                        for (int k = 0; k < attrC.Count; k++)
                                        {
                                            // found is set by id="chassis" and consumed by the
                                            // next value attribute of the same entry, so id must
                                            // come before value.
                                            if (attrC.Item(k).Name == "id" && attrC.Item(k).Value == "chassis")
                                            {
                                                found = true;
                                            }
                                            else if (found & attrC.Item(k).Name == "value")
                                            {
                                                resElem.SetAttribute("chassis_type", attrC.Item(k).Value);
                                                cTypes = xmlDC.CreateElement("ChassisTypes");
                                                // getChassisID4Type maps the lower-cased type text
                                                // to the value written into ChassisTypes.
                                                cTypes.SetAttribute("Value", drariraFunc.getChassisID4Type(attrC.Item(k).Value.ToLower()));
                                                resElem.AppendChild(cTypes);
                                                found = false;
                                            }
                                        }
                                    }// for u
                                    break;
                            }
                        }
                    }
                }
                if (resElem.HasAttributes)
                {
                    mainElement.AppendChild(resElem);
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getCHASSIS>:" + ex.Message, 1);
            }
        }// _getCHASSIS


        /// <summary>
        /// One IDECONTROLLER element per node whose id starts with "ide"; description fills
        /// Description and Caption, and businfo becomes DeviceID.
        /// </summary>
        private void _getIDECONTR(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlNode q;
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        // StartsWith("ide") takes ids such as "ide" and "ide:0".
                        if (qName == "id" && qValue.StartsWith("ide"))
                        {
                            resElem = xmlDC.CreateElement("IDECONTROLLER");
                            XmlNodeList t0Childs = t0Node.ChildNodes;
                            for (int u = 0; u < t0Childs.Count; u++)
                            {
                                if (t0Childs.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (t0Childs.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Description", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Caption", t0Childs.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Name", t0Childs.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("Manufacturer", t0Childs.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("physid", t0Childs.Item(u).InnerText);
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("DeviceID", t0Childs.Item(u).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("version", t0Childs.Item(u).InnerText);
                                        break;
                                    case "width":
                                        resElem.SetAttribute("width", t0Childs.Item(u).InnerText);
                                        break;
                                    case "clock":
                                        resElem.SetAttribute("clock", t0Childs.Item(u).InnerText);
                                        break;
                                }
                            }
                            if (resElem.HasAttributes)
                            {
                                mainElement.AppendChild(resElem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getIDECONTR>:" + ex.Message, 1);
            }
        }// _getIDE


        /// <summary>
        /// Same mapping as _getIDECONTR, for nodes whose id starts with "scsi", each giving one
        /// SCSICONTROLLER element.
        /// </summary>
        private void _getSCSICONTR(ref XmlDocument lshwDoc, ref XmlElement mainElement, ref XmlDocument xmlDC)
        {
            try
            {
                int nNodes;
                XmlElement resElem;
                XmlNodeList docNodeList = lshwDoc.DocumentElement.GetElementsByTagName("node");
                nNodes = docNodeList.Count;
                for (int i = 0; i < nNodes; i++)
                {
                    XmlNode t0Node = docNodeList.Item(i);
                    XmlNode q;
                    XmlAttributeCollection attrC = t0Node.Attributes;
                    int t0AttrCount = attrC.Count;
                    for (int j = 0; j < t0AttrCount; j++)
                    {
                        q = attrC.Item(j);
                        string qName = q.Name;
                        string qValue = q.Value;
                        if (qName == "id" && qValue.StartsWith("scsi"))
                        {
                            resElem = xmlDC.CreateElement("SCSICONTROLLER");
                            XmlNodeList t0Childs = t0Node.ChildNodes;
                            for (int u = 0; u < t0Childs.Count; u++)
                            {
                                if (t0Childs.Item(u).Name == "node")
                                {
                                    continue;
                                }
                                switch (t0Childs.Item(u).Name)
                                {
                                    case "description":
                                        resElem.SetAttribute("Description", t0Childs.Item(u).InnerText);
                                        resElem.SetAttribute("Caption", t0Childs.Item(u).InnerText);
                                        break;
                                    case "product":
                                        resElem.SetAttribute("Name", t0Childs.Item(u).InnerText);
                                        break;
                                    case "vendor":
                                        resElem.SetAttribute("Manufacturer", t0Childs.Item(u).InnerText);
                                        break;
                                    case "physid":
                                        resElem.SetAttribute("physid", t0Childs.Item(u).InnerText);
                                        break;
                                    case "businfo":
                                        resElem.SetAttribute("DeviceID", t0Childs.Item(u).InnerText);
                                        break;
                                    case "version":
                                        resElem.SetAttribute("version", t0Childs.Item(u).InnerText);
                                        break;
                                    case "width":
                                        resElem.SetAttribute("width", t0Childs.Item(u).InnerText);
                                        break;
                                    case "clock":
                                        resElem.SetAttribute("clock", t0Childs.Item(u).InnerText);
                                        break;
                                }
                            }
                            if (resElem.HasAttributes)
                            {
                                mainElement.AppendChild(resElem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drariraFunc.write2log("ERROR in <_getSCSICONTR>:" + ex.Message, 1);
            }
        }// _getSCSI
    }
}
