/*
 * Base class helper that fills the settings fields it inherits and gives the other classes
 * logging, external commands and text parsers. The constructor sets HOST_NAME and DOMAIN_NAME.
 * readConfigFile reads the local conf, and its scan-mode flags then decide which /tmp file
 * readSettings reads and which scheduler INI GetSettingsFileName names, so it has to run before
 * those. Each read method parses KEY=VALUE text through readKeyValueFile and overwrites only the
 * keys present, so missing keys keep their earlier values. The command methods start processes
 * without a shell and return output or an exit code, logging failures. The parsers turn
 * lsb_release, df and fdisk text into the values a scan stores.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace ADLinuxScanner
{
    /// <summary>
    /// Helper for all classes: log, settings files, external commands and small parsers.
    /// The settings themselves are the fields of ADLinuxSettings.
    /// </summary>
    public class DRARIRAHelpFunctions : ADLinuxSettings
    {
        // ADLinuxService and MainClass each hold an instance, both write into the same log file
        private static readonly object logLocker = new object();

        // SMBIOS chassis types, the number is the position + 1
        private static readonly string[] chassisTypes = { "other", "unknown", "desktop", "low-profile", "pizzabox",
            "mini-tower", "tower", "portable", "laptop", "notebook", "handheld", "docking", "all-in-one", "sub-notebook",
            "space-saving", "lunchbox", "server", "expansion", "sub", "bus-expansion", "peripheral", "raid", "rackmount",
            "sealed", "multi-system", "pci", "advanced-tca", "blade", "enclosure", "tablet", "convertible", "detachable",
            "iot-gateway", "embedded", "mini", "stick" };

        /// <summary>
        /// Takes the host name and, when it has no dot, asks DNS for the full name. The part before
        /// the first dot becomes HOST_NAME and the rest DOMAIN_NAME. Example: pc1.corp.local gives
        /// pc1 and corp.local, and a name without a dot gives an empty domain.
        /// </summary>
        public DRARIRAHelpFunctions()
        {
            try
            {
                string host = System.Net.Dns.GetHostName();
                if (!host.Contains("."))
                {
                    host = System.Net.Dns.GetHostEntry(host).HostName;
                }
                HOST_NAME = host.Split('.')[0];
                DOMAIN_NAME = host.Contains(".") ? host.Substring(host.IndexOf('.') + 1) : "";
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error in <DRARIRAHelpFunctions>:" + ex.Message);
                // Used when an exception came before the split, for example from the DNS lookup,
                // and HOST_NAME is still the empty string.
                if (HOST_NAME == "") HOST_NAME = Environment.MachineName;
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        // LOG
        ////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Writes msg with date and time into LOG_FILE when level is not above LOG_MODE
        /// (0 always, 1 error, 2 debug, 3 info).
        /// </summary>
        public void write2log(string msg, int level)
        {
            // Example: with LOG_MODE 1, levels 0 and 1 are written, while debug (2) and info (3)
            // lines are dropped.
            if (level > LOG_MODE)
                return;
            // The lock is static, so all instances in this process write their lines one after
            // another.
            lock (logLocker)
            {
                try
                {
                    File.AppendAllText(Path.Combine(DRARIRA_SERVICE_DIR, LOG_FILE), getCorrectDate() + " " + msg + Environment.NewLine);
                }
                catch (Exception ex)
                {
                    // Failures go only to the console and are not rethrown, so logging never stops
                    // the caller.
                    System.Console.WriteLine("ERROR in <write2log>:" + ex.Message);
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        // EINSTELLUNGEN
        ////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Reads the local ADLinuxScanner.conf in the service folder.
        /// </summary>
        public void readConfigFile()
        {
            try
            {
                // Each key is applied only if it is present. Convert.ToInt32 throws on text that
                // is not a number, which ends the reading at that key with the earlier keys
                // already applied.
                Hashtable conf = readKeyValueFile(DRARIRA_SERVICE_DIR + DIR_SEP + ADLinux_Conf_File);
                if (conf.ContainsKey("LOG_FILE_NAME")) LOG_FILE = conf["LOG_FILE_NAME"].ToString();
                if (conf.ContainsKey("LOG_MODE")) LOG_MODE = Convert.ToInt32(conf["LOG_MODE"]);
                if (conf.ContainsKey("SCAN_MODE")) SCAN_MODE = Convert.ToInt32(conf["SCAN_MODE"]);
                if (conf.ContainsKey("CHECK_INI_FILE")) CHECK_INI_FILE = Convert.ToInt32(conf["CHECK_INI_FILE"]);
                // The conf key is CHECK_INI_FILE_INTERVAL, while the field is
                // CHECK_INI_FILE_INTERVALL.
                if (conf.ContainsKey("CHECK_INI_FILE_INTERVAL")) CHECK_INI_FILE_INTERVALL = Convert.ToInt32(conf["CHECK_INI_FILE_INTERVAL"]);
                if (conf.ContainsKey("IGEL_SCAN")) IGEL_SCAN_MODE = Convert.ToInt32(conf["IGEL_SCAN"]);
                if (conf.ContainsKey("MACOSX_SCAN")) MACOSX_SCAN_MODE = Convert.ToInt32(conf["MACOSX_SCAN"]);
            }
            catch (Exception ex)
            {
                write2log("ERROR in <readConfigFile>:" + ex.Message, 1);
            }
        }

        /// <summary>
        /// Reads the connection settings from /tmp (the file of the scan mode).
        /// </summary>
        public void readSettings()
        {
            try
            {
                string tmp_file = AD_WIN_TMP_FILE;
                if (IGEL_SCAN_MODE == 1) tmp_file = AD_WIN_TMP_FILE4IGEL;
                // macOS is tested last, so with both flags set the macOS file is read.
                // GetSettingsFileName also prefers macOS, while CIFSClientLibs prefers IGEL.
                if (MACOSX_SCAN_MODE == 1) tmp_file = AD_WIN_TMP_FILE4MAC;
                // The connection file is always looked up in /tmp, and a missing file leaves every
                // field unchanged.
                Hashtable conf = readKeyValueFile("/tmp/" + tmp_file);
                if (conf.ContainsKey("AD_COMPANY")) AD_COMPANY = conf["AD_COMPANY"].ToString();
                if (conf.ContainsKey("AD_WIN_NETPATH")) AD_WIN_NETPATH = conf["AD_WIN_NETPATH"].ToString();
                if (conf.ContainsKey("AD_WIN_NETUSER")) AD_WIN_NETUSER = conf["AD_WIN_NETUSER"].ToString();
                if (conf.ContainsKey("AD_WIN_NETPWD")) AD_WIN_NETPWD = conf["AD_WIN_NETPWD"].ToString();
                if (conf.ContainsKey("AD_LIN_UDPPORT")) AD_LIN_UDPPORT = conf["AD_LIN_UDPPORT"].ToString();
                if (conf.ContainsKey("AD_LIN_CLIENTIP")) AD_LIN_CLIENTIP = conf["AD_LIN_CLIENTIP"].ToString();
                if (conf.ContainsKey("AD_SCAN_ConnectionType")) AD_SCAN_ConnectionType = conf["AD_SCAN_ConnectionType"].ToString();
                if (conf.ContainsKey("AD_SCAN_WebDAVUrl")) AD_SCAN_WebDAVUrl = conf["AD_SCAN_WebDAVUrl"].ToString();
                if (conf.ContainsKey("AD_SCAN_WebDAVUser")) AD_SCAN_WebDAVUser = conf["AD_SCAN_WebDAVUser"].ToString();
                if (conf.ContainsKey("AD_SCAN_WebDAVPwd")) AD_SCAN_WebDAVPwd = conf["AD_SCAN_WebDAVPwd"].ToString();
            }
            catch (Exception ex)
            {
                write2log("ERROR in <readSettings>:" + ex.Message, 1);
            }
        }

        /// <summary>
        /// Reads the scheduler values from the local copy of the scheduler INI.
        /// </summary>
        public void readScannerTimerSettings()
        {
            try
            {
                // Reads the local copy that copyINIFromShare writes. Before the first copy the
                // file is missing, and all scheduler fields keep their values.
                Hashtable conf = readKeyValueFile(DRARIRA_SERVICE_DIR + DIR_SEP + GetSettingsFileName());
                if (conf.ContainsKey("AD_SCAN_ON_RESTART")) AD_SCAN_ON_RESTART = conf["AD_SCAN_ON_RESTART"].ToString();
                if (conf.ContainsKey("AD_SCAN_SCHEDULED")) AD_SCAN_SCHEDULED = conf["AD_SCAN_SCHEDULED"].ToString();
                if (conf.ContainsKey("AD_SCAN_AT_DAY")) AD_SCAN_AT_DAY = conf["AD_SCAN_AT_DAY"].ToString();
                if (conf.ContainsKey("AD_REGARD_TIMING")) AD_REGARD_TIMING = conf["AD_REGARD_TIMING"].ToString();
                if (conf.ContainsKey("AD_SCAN_TIME_FROM")) AD_SCAN_TIME_FROM = conf["AD_SCAN_TIME_FROM"].ToString();
                if (conf.ContainsKey("AD_SCAN_TIME_TO")) AD_SCAN_TIME_TO = conf["AD_SCAN_TIME_TO"].ToString();
            }
            catch (Exception ex)
            {
                write2log("ERROR in <readScannerTimerSettings>:" + ex.Message, 1);
            }
        }

        /// <summary>
        /// The scheduler INI of the scan mode, as it is named on the share and in the service folder.
        /// </summary>
        public string GetSettingsFileName()
        {
            // macOS is tested before IGEL, so with both flags set the macOS name wins.
            if (MACOSX_SCAN_MODE == 1) return AD_WIN_SETTINGS_FILE4MAC;
            if (IGEL_SCAN_MODE == 1) return AD_WIN_SETTINGS_FILE4IGEL;
            return AD_WIN_SETTINGS_FILE;
        }

        /// <summary>
        /// true as long as no scheduler INI was copied into the service folder.
        /// </summary>
        public bool checkFirstStart()
        {
            // Same path that copyINIFromShare fills, so the result turns false after the first
            // successful copy.
            return !File.Exists(DRARIRA_SERVICE_DIR + DIR_SEP + GetSettingsFileName());
        }

        public void printRemoteSettings()
        {
            // Logged at debug level 2. AD_WIN_NETPWD and AD_SCAN_WebDAVPwd are not among the lines
            // written.
            write2log(" ------------------------------------------", 2);
            write2log(" Folgende (entfernte) Parameter wurden ermittelt:", 2);
            write2log("   AD_COMPANY             :\t" + AD_COMPANY, 2);
            write2log("   AD_WIN_NETPATH         :\t" + AD_WIN_NETPATH, 2);
            write2log("   AD_WIN_NETUSER         :\t" + AD_WIN_NETUSER, 2);
            write2log("   AD_LIN_UDPPORT         :\t" + AD_LIN_UDPPORT, 2);
            write2log("   AD_LIN_CLIENTIP        :\t" + AD_LIN_CLIENTIP, 2);
            write2log("   AD_SCAN_ConnectionType :\t" + AD_SCAN_ConnectionType, 2);
            write2log("   AD_SCAN_WebDAVUrl      :\t" + AD_SCAN_WebDAVUrl, 2);
            write2log("   AD_SCAN_WebDAVUser     :\t" + AD_SCAN_WebDAVUser, 2);
            write2log(" ------------------------------------------", 2);
        }

        public void printScheduledSettings()
        {
            write2log(" ------------------------------------------", 2);
            write2log(" Folgende Scheduler-Parameter wurden ermittelt:", 2);
            write2log("   AD_SCAN_ON_RESTART     :\t" + AD_SCAN_ON_RESTART, 2);
            write2log("   AD_SCAN_SCHEDULED      :\t" + AD_SCAN_SCHEDULED, 2);
            write2log("   AD_SCAN_AT_DAY         :\t" + AD_SCAN_AT_DAY, 2);
            write2log("   AD_REGARD_TIMING       :\t" + AD_REGARD_TIMING, 2);
            write2log("   AD_SCAN_TIME_FROM      :\t" + AD_SCAN_TIME_FROM, 2);
            write2log("   AD_SCAN_TIME_TO        :\t" + AD_SCAN_TIME_TO, 2);
            write2log(" ------------------------------------------", 2);
        }

        /// <summary>
        /// KEY=VALUE lines of a settings file; '#' and ';' start a comment line. A missing file gives no keys.
        /// </summary>
        private Hashtable readKeyValueFile(string path)
        {
            // A missing file is logged only at info level 3 and gives an empty table.
            if (!File.Exists(path))
            {
                write2log(" Die Datei [" + path + "] ist nicht vorhanden.", 3);
                return new Hashtable();
            }
            return parseKeyValues(File.ReadAllText(path), '=');
        }

        /// <summary>
        /// Splits on \n and trims each line, so \r\n endings work too, and null text gives an empty
        /// table. pos &lt; 1 skips lines without a separator and lines that start with one. Only
        /// the first separator splits the line, so A=b=c gives key A with value b=c, and a later
        /// duplicate key overwrites an earlier one.
        /// </summary>
        private static Hashtable parseKeyValues(string text, char sep)
        {
            Hashtable ret = new Hashtable();
            foreach (string raw in (text ?? "").Split('\n'))
            {
                string line = raw.Trim();
                int pos = line.IndexOf(sep);
                if (line.StartsWith("#") || line.StartsWith(";") || pos < 1)
                    continue;
                ret[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Trim();
            }
            return ret;
        }

        ////////////////////////////////////////////////////////////////////////////
        // KOMMANDOS
        ////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Starts cmd without a shell and returns the first line of its output, or all of it with fullOutput.
        /// </summary>
        public string RunCmd(string cmd, string args = "", bool fullOutput = false)
        {
            // On any exception it logs and returns "", so a command that fails to start looks the
            // same to callers as one with empty output.
            string ret = "";
            try
            {
                string output;
                runProcess(cmd, args, out output);
                ret = output;
                if (!fullOutput)
                {
                    // Takes the first line only; output with no lines gives "".
                    ret = new StringReader(output).ReadLine() ?? "";
                }
            }
            catch (Exception ex)
            {
                write2log("ERROR in <RunCmd>:" + cmd + " " + ex.Message, 1);
            }
            return ret;
        }

        public string RunCmdWithPipe(string cmd, string args)
        {
            // The full output with leading and trailing whitespace and newlines removed.
            return RunCmd(cmd, args, true).Trim();
        }

        public int RunCmdAndGetExitcode(string cmd, string args)
        {
            try
            {
                string output;
                // Returns the process exit code. An exception, such as a missing program, becomes
                // -1 below.
                return runProcess(cmd, args, out output);
            }
            catch (Exception ex)
            {
                write2log("ERROR in <RunCmdAndGetExitcode>:" + cmd + " " + ex.Message, 1);
                return -1;
            }
        }

        public int RunMacosxCmdAndGetExitcode(string cmd, string args)
        {
            // Runs exactly like RunCmdAndGetExitcode.
            return RunCmdAndGetExitcode(cmd, args);
        }

        /// <summary>
        /// Output of IGEL's getactivatedservices ("" where it cannot run).
        /// </summary>
        public string RunCmdIGEL()
        {
            // Returns every line of output, and "" when the command cannot start, through RunCmd's
            // catch.
            return RunCmd("getactivatedservices", "", true);
        }

        private static int runProcess(string cmd, string args, out string output)
        {
            // UseShellExecute false starts cmd directly so its output can be redirected. No shell
            // expands the arguments, so $HOME stays literal, as the tests show.
            ProcessStartInfo psi = new ProcessStartInfo(cmd, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            using (Process p = Process.Start(psi))
            {
                // Stderr is read in the background while stdout is read to the end, so the child
                // does not block on a full stderr pipe. Process.Start throws for a missing
                // program, and the callers catch that.
                p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>
        /// Runs lshw into xml/lshw.xml; the old file is deleted first, so that its creation time is this scan's.
        /// </summary>
        public string RunLSHW()
        {
            string fn = getXMLDir() + "lshw.xml";
            try
            {
                // When lshw gives no output nothing is written, so the returned path may not
                // exist.
                if (File.Exists(fn)) File.Delete(fn);
                string lshw_out = RunCmd(PATH2LSHW, "-xml", true);
                if (lshw_out != "") File.WriteAllText(fn, lshw_out);
            }
            catch (Exception ex)
            {
                write2log("ERROR in <RunLSHW>:" + ex.Message, 1);
            }
            return fn;
        }

        public string GetXMLName()
        {
            // The result XML is named after the host, inside the xml folder.
            return getXMLDir() + HOST_NAME + ".xml";
        }

        private string getXMLDir()
        {
            string dir = DRARIRA_SERVICE_DIR + DIR_SEP + "xml" + DIR_SEP;
            // CreateDirectory does nothing when the folder exists, so it is called on every use.
            Directory.CreateDirectory(dir);
            return dir;
        }

        ////////////////////////////////////////////////////////////////////////////
        // DATEIEN UND PARSER
        ////////////////////////////////////////////////////////////////////////////

        public string ReadFile(string path)
        {
            // Returns the first line, or "" for an empty file; a missing file throws to the
            // caller.
            foreach (string line in File.ReadLines(path))
                return line;
            return "";
        }

        public ArrayList ReadFile(string path, string mode)
        {
            // Returns all lines of the file as an ArrayList.
            return new ArrayList(File.ReadAllLines(path));
        }

        /// <summary>
        /// Output of "lsb_release -a" as distributor, description, release and codename.
        /// </summary>
        public Hashtable GetLSBRelease(string lsb_output)
        {
            // Example: "Release:\t12" splits at the colon, and trimming gives release 12.
            return getReleaseValues(parseKeyValues(lsb_output, ':'), "Distributor ID", "Description", "Release", "Codename");
        }

        /// <summary>
        /// /etc/lsb-release (DISTRIB_*=) as distributor, description, release and codename.
        /// </summary>
        public Hashtable GetLSBRelease4IGEL(string lsb_content)
        {
            // Values keep their quotes, so DISTRIB_DESCRIPTION="IGEL OS 11" gives "IGEL OS 11"
            // with the quotes.
            return getReleaseValues(parseKeyValues(lsb_content, '='), "DISTRIB_ID", "DISTRIB_DESCRIPTION", "DISTRIB_RELEASE", "DISTRIB_CODENAME");
        }

        private static Hashtable getReleaseValues(Hashtable values, params string[] names)
        {
            // names must follow the order of keys. A name missing from values gives "".
            string[] keys = { "distributor", "description", "release", "codename" };
            Hashtable ret = new Hashtable();
            for (int i = 0; i < keys.Length; i++)
            {
                ret[keys[i]] = values.ContainsKey(names[i]) ? values[names[i]] : "";
            }
            return ret;
        }

        /// <summary>
        /// Available space of device in the output of "df -lk", in bytes; "" when it is not listed.
        /// </summary>
        public string GetFree4Disk(string device, string df_output)
        {
            foreach (string line in (df_output ?? "").Split('\n'))
            {
                // Splits the columns on runs of whitespace. The first column must equal device
                // exactly, so /dev/sda1 does not match /dev/sda10.
                string[] cols = Regex.Split(line.Trim(), "\\s+");
                if (cols.Length > 3 && cols[0] == device)
                {
                    // Column index 3 is Available in 1K blocks. Example: 27049180 × 1024 =
                    // 27698360320. A value that is not a number throws and is not caught here.
                    return (Convert.ToInt64(cols[3]) * 1024).ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Size of device from its "Disk device: ..., N bytes" line of "fdisk -l --bytes".
        /// </summary>
        public string GetSize4Disk(string device, string fdisk_output)
        {
            // Multiline lets ^ match at each line. Escape makes '/' and '.' in device literal, and
            // the lazy .*? stops at the first number followed by " bytes". Example: "Disk
            // /dev/sda: 238.47 GiB, 256060514304 bytes" gives 256060514304.
            Match m = Regex.Match(fdisk_output ?? "", "^Disk " + Regex.Escape(device) + ":.*?(\\d+) bytes", RegexOptions.Multiline);
            return m.Success ? m.Groups[1].Value : "";
        }

        /// <summary>
        /// Cylinders of a disk with size bytes at 255 heads, 63 sectors and 512 bytes a sector.
        /// </summary>
        public string getCyl4HDD(string size)
        {
            try
            {
                // One cylinder is 255 × 63 × 512 = 8225280 bytes, and integer division truncates:
                // 256060514304 gives 31130. Text that is not a number, including "", logs an error
                // and gives "".
                return (Convert.ToInt64(size) / (255 * 63 * 512)).ToString();
            }
            catch (Exception ex)
            {
                write2log("ERROR in <getCyl4HDD>:" + ex.Message, 1);
                return "";
            }
        }

        public string getChassisID4Type(string chassis)
        {
            // Exact, case-sensitive lookup. An unknown value gives 2, the position of "unknown".
            // Example: notebook is at index 9 and gives 10.
            int pos = Array.IndexOf(chassisTypes, chassis);
            return (pos < 0 ? 2 : pos + 1).ToString();
        }

        public string getCorrectDate()
        {
            // Local time on the 24-hour clock, the same format in the log and in the status lines.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        public string getShortTimeStamp(DateTime time)
        {
            // Only the year, month and day digits, with no separators.
            return time.ToString("yyyyMMdd");
        }
    }
}
