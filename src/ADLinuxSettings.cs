/*
 * Holds the scanner's settings as public mutable fields, each given its default in the
 * constructor. Several paths are derived from the process's working directory at construction
 * time, so they depend on where the process was started. The constructor then probes the
 * filesystem to detect the platform, setting IGEL_SCAN_MODE or MACOSX_SCAN_MODE to 1. The two
 * probes are independent, so both flags can end up set.
 */
using System;
using System.Linq;

namespace ADLinuxScanner
{
    public class ADLinuxSettings
    {
        public String SCANNER_VERSION;

        //logger
        public String SERVICE_NAME;
        public String LOG_FILE;
        public int LOG_MODE;

        public int SCAN_MODE;

        //check if inifile changed
        public int CHECK_INI_FILE; // disabled by default
        /// <summary>
        /// Holds a duration in milliseconds. The default is 1000 * 86400 = 86,400,000, which is one
        /// day.
        /// </summary>
        public int CHECK_INI_FILE_INTERVALL;// 1 day

        //IGEL specific
        public int IGEL_SCAN_MODE;

        //MacOSX specific
        public int MACOSX_SCAN_MODE;

        //Settings files
        public String AD_WIN_TMP_FILE;
        public String AD_WIN_TMP_FILE4IGEL;
        public String AD_WIN_TMP_FILE4MAC;
        public String AD_WIN_SETTINGS_FILE;
        public String AD_WIN_SETTINGS_FILE4IGEL;
        public String AD_WIN_SETTINGS_FILE4MAC;

        public String IGEL_FW_DIR;


        public String DRARIRA_IGEL_URL;
        public String DRARIRA_IGEL_SCRIPT2;
        public String DRARIRA_IGEL_SCRIPT;
        public String DRARIRA_IGEL_MOUNT_POINT;

        public String DRARIRA_MACOSX_SCRIPT;
        public String DRARIRA_MACOSX_XML;
        public String DRARIRA_MACOSX_MOUNT_POINT;
        
        
        //default Settings for settingsfile
        public String AD_COMPANY;

        public String AD_WIN_NETPATH;
        public String AD_WIN_NETUSER;
        public String AD_WIN_NETPWD;
        
        //Scanner UDP default Port
        public String AD_LIN_UDPPORT;
        public String AD_LIN_CLIENTIP;

        //ADLinux Scanner settings from ini file

        public String AD_SCAN_ON_RESTART;
        public String AD_SCAN_SCHEDULED;
        public String AD_SCAN_AT_DAY;
        public String AD_REGARD_TIMING;
        public String AD_SCAN_TIME_FROM;
        public String AD_SCAN_TIME_TO;
        public String AD_SCAN_ConnectionType;//0 = Windows Share 1 = WebDAV

        public String AD_SCAN_WebDAVUrl;
        public String AD_SCAN_WebDAVUser;
        public String AD_SCAN_WebDAVPwd;

        public String START_RESCAN_FLAG;

        public char DIR_SEP;            // '/'    under IGEL OS Linux
        public String  DRARIRA_SERVICE_DIR;

        public String  PATH2LSHW;
        public String PATH2IGELFW;      // path to igel release notes dir
        public String SCANNER_LOCKER;
        public String ADLinux_Conf_File;// "ADLinuxScanner.conf"

        public String HOST_NAME;
        public String DOMAIN_NAME;
        
        /// <summary>
        /// Assignment order matters here. IGEL_FW_DIR and DRARIRA_SERVICE_DIR must be set before
        /// the paths built from them. The platform probes run last, so a detected platform
        /// overrides the 0 defaults set earlier.
        /// </summary>
        public ADLinuxSettings()
        {
            SCANNER_VERSION = "4.4.6";
            SERVICE_NAME = "DRARIRA ADLinuxScanner";
            LOG_FILE = "drarira_linux_scanner.log";
            LOG_MODE = 1;
            SCAN_MODE = 0;

            CHECK_INI_FILE =0 ; // disabled by default
            // The product 86,400,000 fits in an int, whose limit is about 2.147 billion. An
            // interval longer than about 24 days would overflow this int field.
            CHECK_INI_FILE_INTERVALL = (1000 * 86400);// 1 day

            IGEL_SCAN_MODE = 0;

            MACOSX_SCAN_MODE = 0;

            AD_WIN_TMP_FILE = "ADLinuxScannerSettings.ini";
            AD_WIN_TMP_FILE4IGEL = "ADIGELScannerSettings.ini";
            AD_WIN_TMP_FILE4MAC = "ADMacOSScannerSettings.ini";
            AD_WIN_SETTINGS_FILE = "DRARIRALinuxSetting.ini"; 
            AD_WIN_SETTINGS_FILE4IGEL = "FCSIGELSetting.ini";
            AD_WIN_SETTINGS_FILE4MAC = "DRARIRAMacOSSetting.ini";

            IGEL_FW_DIR = "igel_release_notes";

            DRARIRA_IGEL_URL = "http://scanner-updates.example/igel/";
            DRARIRA_IGEL_SCRIPT2 = "/.ffpro/ad-linux-scanner_igel_autostart.sh";
            DRARIRA_IGEL_SCRIPT = "/wfs/user/ad-linux-scanner_igel_autostart.sh";
            DRARIRA_IGEL_MOUNT_POINT = "/var/drarira_mount";

            DRARIRA_MACOSX_SCRIPT = "/opt/drarira.software/ad-linux-scanner/mac/DRARIRA_Mac_Scanner.sh";
            DRARIRA_MACOSX_XML = "/opt/drarira.software/ad-linux-scanner/mac/DRARIRA_Profile.xml";
            DRARIRA_MACOSX_MOUNT_POINT = "/opt/drarira.software/ad-linux-scanner/mac/mount";

            AD_COMPANY = "";

            AD_WIN_NETPATH = "";//NO NULLS ALLOWED!!! PLEASE set "" when no Path is given!!!
            AD_WIN_NETUSER = "";//NO NULLS ALLOWED!!!
            AD_WIN_NETPWD = "";//NO NULLS ALLOWED!!!

           
            AD_LIN_UDPPORT = "44000";
            AD_LIN_CLIENTIP = "";
            
            AD_SCAN_ON_RESTART = "";
            AD_SCAN_SCHEDULED = "";
            AD_SCAN_AT_DAY = "";
            AD_REGARD_TIMING = "";
            AD_SCAN_TIME_FROM = "";
            AD_SCAN_TIME_TO = "";
            AD_SCAN_ConnectionType = "0";//0 = Windows Share 1 = WebDAV
            
            AD_SCAN_WebDAVUrl = "";
            AD_SCAN_WebDAVUser = "";
            AD_SCAN_WebDAVPwd = "";
            
            START_RESCAN_FLAG = ".scanme";

        // Taken from the runtime platform, so it is '/' on Linux and macOS.
        DIR_SEP = System.IO.Path.DirectorySeparatorChar;
            // This is the working directory at construction time, not necessarily where the
            // executable lives. Every path built below inherits it.
            DRARIRA_SERVICE_DIR = System.IO.Directory.GetCurrentDirectory();
            // Only the join to the service directory uses DIR_SEP. The inner "lshw/lshw" keeps its
            // literal '/' on every platform. For example, a working directory of /opt/scan gives
            // /opt/scan/lshw/lshw.
            PATH2LSHW = DRARIRA_SERVICE_DIR + DIR_SEP + "lshw/lshw";
            // Reads IGEL_FW_DIR, which is why that field is assigned earlier in the constructor.
            PATH2IGELFW = DRARIRA_SERVICE_DIR + DIR_SEP + IGEL_FW_DIR;
            SCANNER_LOCKER = DRARIRA_SERVICE_DIR + DIR_SEP + "adlin-scanner.lock";
            ADLinux_Conf_File = "ADLinuxScanner.conf";

            
            HOST_NAME = "";
            DOMAIN_NAME = "";

            try
            {
                // The presence of the /proc/igel directory alone marks the host as IGEL OS.
                if (System.IO.Directory.Exists("/proc/igel"))
                {
                    IGEL_SCAN_MODE = 1;
                }
                // Both /private/etc and /usr/bin/sw_vers must exist before the host counts as
                // macOS. This is checked even when the IGEL check has already succeeded.
                if (System.IO.Directory.Exists("/private/etc") && System.IO.File.Exists("/usr/bin/sw_vers"))
                {
                    MACOSX_SCAN_MODE = 1;
                }
            }
            catch (Exception e)
            {
                // The exception is only printed, and construction still completes. A mode flag set
                // before the failing check stays set, while any later check never runs.
                System.Console.WriteLine("Error in <ADLinuxSettings>:" + e.Message);
            }
        }
    }
}
