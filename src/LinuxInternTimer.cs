/*
 * Runs a scanner service's background work on four System.Timers timers, which the constructor
 * creates after it reads the settings. A one-shot start timer hands off to the service precheck. A
 * config timer rereads the configuration and, in server-scan mode, reads settings from the
 * network. A schedule timer decides whether a restart setting or the age of the last hardware
 * result calls for a local scan, and a rescan timer polls once a minute for a flag file. Every
 * scan in this class starts through forkLocalScan, and all handlers share the static helper for
 * settings and logging.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;

namespace ADLinuxScanner
{
    public class LinuxInternTimer
    {
        /// <summary>
        /// Log levels passed to write2log; SERVERSCAN is compared with SCAN_MODE in
        /// confOnElapsedTime.
        /// </summary>
        private const int LOG_ERROR = 1;
        private const int LOG_DEBUG = 2;
        private const int LOG_INFO = 3;
        private const int SERVERSCAN = 0;

        // Zeitdifferenz bis zum Start (5s)
        public System.Timers.Timer main_timer = new System.Timers.Timer();
        public System.Timers.Timer config_timer = new System.Timers.Timer();
        public System.Timers.Timer sched_timer = new System.Timers.Timer();
        public System.Timers.Timer rescan_timer = new System.Timers.Timer();

        /// <summary>
        /// Static, so a second instance replaces the helper for all instances; the static methods
        /// checkTimePoint and forkLocalScan depend on the constructor having set it.
        /// </summary>
        static DRARIRAHelpFunctions drariraFunc;

        /// <summary>
        /// Starts at 1 so that the first restart check claims the restart scan; nothing in this
        /// class sets it back to 1, so there is at most one such scan per instance.
        /// </summary>
        private int service_started_flag = 1;
                                               
        public LinuxInternTimer(ref DRARIRAHelpFunctions drariraFunc_ref)
        {
            try
            {
                // drariraFunc is assigned first, so the catch below can log an error of the
                // settings read even on the first construction.
                drariraFunc = drariraFunc_ref;
                // Settings must be loaded before the timers read CHECK_INI_FILE and
                // CHECK_INI_FILE_INTERVALL; if this throws, the catch logs it and no timer gets
                // wired.
                MainClass.readAllSettings();

                this.main_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnElapsedTime);
                this.main_timer.Interval = 5000;   //  5 Sek
                // The handler disables this timer on its first tick, so it acts as a single
                // delayed start.
                this.main_timer.Enabled = true;

                drariraFunc.write2log(" CHECK_INI_FILE ? = [" + drariraFunc.CHECK_INI_FILE.ToString() + "]", LOG_DEBUG);
                this.config_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.confOnElapsedTime);
                // Interval is in milliseconds; System.Timers.Timer throws ArgumentException for a
                // value of zero or less, and the catch then leaves every later timer unconfigured.
                this.config_timer.Interval = drariraFunc.CHECK_INI_FILE_INTERVALL;
                drariraFunc.write2log(" config_timer.Interval = [" + drariraFunc.CHECK_INI_FILE_INTERVALL.ToString() + "]", LOG_DEBUG);
                // Only 0 disables the config timer; any other value enables it, but the network
                // read in its handler needs exactly 1.
                if (drariraFunc.CHECK_INI_FILE == 0)
                {
                    this.config_timer.Enabled = false;
                }
                else
                {
                    this.config_timer.Enabled = true;
                }

                this.sched_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.schedOnElapsedTime);
                // Same interval as config_timer, so the two fire at about the same rate and either
                // one may claim the restart scan.
                this.sched_timer.Interval = drariraFunc.CHECK_INI_FILE_INTERVALL;
                drariraFunc.write2log(" sched_timer.Interval = [" + drariraFunc.CHECK_INI_FILE_INTERVALL.ToString() + "]", LOG_DEBUG);

                this.rescan_timer.Elapsed += new System.Timers.ElapsedEventHandler(this.RescanOnElapsedTime);
                this.rescan_timer.Interval = 60000;  // One Minute
                // The rescan timer is enabled whatever CHECK_INI_FILE holds.
                this.rescan_timer.Enabled = true;
                drariraFunc.write2log(" rescan_timer.Interval = [60 Sekunden]", LOG_DEBUG);

                if (drariraFunc.CHECK_INI_FILE == 0)
                {
                    this.sched_timer.Enabled = false;
                }
                else
                {
                    this.sched_timer.Enabled = true;
                }
            }
            catch (System.Exception ex)
            {
                drariraFunc.write2log("ERROR in <LinuxInternTimer>:" + ex.Message, LOG_ERROR);
            }
        }

        private void RescanOnElapsedTime(object source, ElapsedEventArgs e)
        {
            try
            {
                // The flag file is deleted before the scan starts, so one flag yields one scan,
                // and a flag written later is picked up at a later tick.
                if (File.Exists(drariraFunc.DRARIRA_SERVICE_DIR + "/" + drariraFunc.START_RESCAN_FLAG))
                {
                    File.Delete(drariraFunc.DRARIRA_SERVICE_DIR + "/" + drariraFunc.START_RESCAN_FLAG);
                    drariraFunc.write2log(" Die <.scanme> - Datei ist vorhanden --> Lokaler Scan wird gestartet ...", LOG_DEBUG);
                    forkLocalScan();
                }
            }
            catch (System.Exception ex)
            {
                drariraFunc.write2log("ERROR in <rescanOnElapsedTime>:" + ex.Message, LOG_ERROR);
            }
        }

        private void OnElapsedTime(object source, ElapsedEventArgs e)
        {
            // Disabled first because the timer would otherwise repeat every five seconds.
            main_timer.Enabled = false;
            MainClass.precheckService();
        }

        private void confOnElapsedTime(object source, ElapsedEventArgs e)
        {
            try
            {
                // Reread before the checks, so AD_SCAN_ON_RESTART and SCAN_MODE reflect the file
                // as of this tick.
                drariraFunc.readConfigFile();
                // service_started_flag is shared with schedOnElapsedTime, so only the first of the
                // two timers to fire runs the restart scan. Timer callbacks run on pool threads,
                // so the check and the reset are one atomic step.
                if (drariraFunc.AD_SCAN_ON_RESTART == "1" && Interlocked.Exchange(ref service_started_flag, 0) == 1)
                {
                    drariraFunc.write2log(" ScanOnRestart = true --> Lokaler Scan wird gestartet ...", LOG_DEBUG);
                    forkLocalScan();
                }
                else
                {
                    drariraFunc.write2log(" Scheduler-Konfiguration wird abgeglichen  ...", LOG_INFO);
                    // Network settings are fetched only in server-scan mode with CHECK_INI_FILE
                    // equal to exactly 1.
                    if (drariraFunc.SCAN_MODE == SERVERSCAN && drariraFunc.CHECK_INI_FILE == 1)
                    {
                        MainClass.readSettingsFromNetwork(false);
                    }
                }//</if drariraFunc.AD_SCAN_ON_RESTART) && service_started_flag>
            }
            catch (System.Exception ex)
            {
                drariraFunc.write2log("ERROR in <confOnElapsedTime>:" + ex.Message, LOG_ERROR);
            }
        }

        private void schedOnElapsedTime(object source, ElapsedEventArgs e)
        {
            try
            {
                // This handler does not reread the config; it uses whatever values the last read
                // left in the helper.
                if (drariraFunc.AD_SCAN_ON_RESTART == "1" && Interlocked.Exchange(ref service_started_flag, 0) == 1)
                {
                    drariraFunc.write2log(" ScanOnRestart = true --> Lokaler Scan wird gestartet ...", LOG_DEBUG);
                    forkLocalScan();
                }
                else
                {
                    // A scheduled scan needs both the schedule switch and the time window from
                    // checkTimePoint; an AD_SCAN_AT_DAY of "0" turns off the age check entirely.
                    if (drariraFunc.AD_SCAN_SCHEDULED == "1" && checkTimePoint())
                    {
                        if (drariraFunc.AD_SCAN_AT_DAY != "0")
                        {
                            // The creation time of this result file serves as the time of the last
                            // scan; if the file is missing, this path starts no scan.
                            String filePath = drariraFunc.DRARIRA_SERVICE_DIR + drariraFunc.DIR_SEP.ToString() + "xml/lshw.xml";
                            if (File.Exists(filePath))
                            {
                                FileInfo fi = new FileInfo(filePath);
                                DateTime t1 = fi.CreationTime;
                                DateTime t2 = DateTime.Now;
                                Double iscanatday = Convert.ToDouble(drariraFunc.AD_SCAN_AT_DAY);
                                DateTime t3 = t1.AddDays(iscanatday);

                                if (t2.Ticks >= t3.Ticks)
                                {
                                    drariraFunc.write2log(" ScanAtDay wurde überschritten --> Lokaler Scan wird gestartet ...", LOG_DEBUG);
                                    forkLocalScan();
                                }
                            }//</if File.Exists(filePath)>
                        }//</if drariraFunc.AD_SCAN_AT_DAY>
                    }
                }
            }
            catch (System.Exception ex)
            {
                drariraFunc.write2log("ERROR in <schedOnElapsedTime>:" + ex.Message, LOG_ERROR);
            }
        }

        static private bool checkTimePoint()
        {
            // Starts true, so the method allows the scan when timing is not regarded, when either
            // bound is empty or "00:00", and when any exception is caught.
            Boolean preCheckIsOK = true;
            try
            {
                if (drariraFunc.AD_REGARD_TIMING == "1")
                {
                    if (!String.IsNullOrEmpty(drariraFunc.AD_SCAN_TIME_FROM) && !String.IsNullOrEmpty(drariraFunc.AD_SCAN_TIME_TO))
                    {
                        String tmpTimeFrom = drariraFunc.AD_SCAN_TIME_FROM;
                        String tmpTimeTo = drariraFunc.AD_SCAN_TIME_TO;

                        // A bound like "2230" becomes "22:30" and is written back to the helper,
                        // so later calls see the colon form; a bound shorter than two characters
                        // makes Substring throw, and the method then returns true.
                        if (!tmpTimeFrom.Contains(":"))
                        {
                            drariraFunc.AD_SCAN_TIME_FROM = tmpTimeFrom.Substring(0, 2) + ":" + tmpTimeFrom.Substring(2);
                        }
                        if (!tmpTimeTo.Contains(":"))
                        {
                            drariraFunc.AD_SCAN_TIME_TO = tmpTimeTo.Substring(0, 2) + ":" + tmpTimeTo.Substring(2);
                        }
                        // A bound of "00:00" on either side turns the window check off.
                        if (drariraFunc.AD_SCAN_TIME_FROM != "00:00" && drariraFunc.AD_SCAN_TIME_TO != "00:00")
                        {
                            DateTime timeFrom = DateTime.Parse(drariraFunc.AD_SCAN_TIME_FROM);
                            DateTime timeTo = DateTime.Parse(drariraFunc.AD_SCAN_TIME_TO);
                            DateTime nowTime = DateTime.Now;

                            // DateTime.Parse of a bare time gives today's date. A range like
                            // "22:00" to "06:00" crosses midnight: now must then be after FROM or
                            // before TO.
                            if ((nowTime.Ticks >= timeFrom.Ticks && nowTime.Ticks <= timeTo.Ticks)
                                || (timeFrom.Ticks > timeTo.Ticks && (nowTime.Ticks >= timeFrom.Ticks || nowTime.Ticks <= timeTo.Ticks)))
                            {
                                // For example, with FROM "08:00" and TO "18:00", a tick at 12:00
                                // passes the first test, while a tick at 20:00 fails both tests
                                // and the method returns false.
                                preCheckIsOK= true;
                            }
                            else
                            {
                                preCheckIsOK = false;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                drariraFunc.write2log("ERROR in <checkTimePoint>:" + ex.Message, LOG_ERROR);
            }
            return preCheckIsOK;
        }

        static private void forkLocalScan()
        {
            try
            {
                // The scan runs synchronously, so the timer handler that called this method blocks
                // until runLocalScan returns; any exception is logged and not rethrown.
                DRARIRAScanner scanner = new DRARIRAScanner(ref drariraFunc);
                scanner.runLocalScan();
                scanner = null;
            }
            catch (System.Exception ex)
            {
                drariraFunc.write2log("ERROR in <forkLocalScan>:" + ex.Message, LOG_ERROR);
            }
        }
    }
}
