/*
 * Builds LinuxInternTimer on a ServiceFolder's Func, as MainClass does, and watches its timers
 * through files and log lines. Three things are checked: the rescan timer acting on a .scanme
 * file, the scheduled scan once the last scan is overdue, and the private static checkTimePoint
 * called through reflection. StartTimers disables the main timer as soon as it is made. Each test
 * stops all four timers, so none keeps firing into a later test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace ADLinuxScanner.Tests
{
    /// <summary>
    /// Jobs 9 and 10: the timers of LinuxInternTimer, made as MainClass makes its own.
    /// </summary>
    public class TimerTests
    {
        private static LinuxInternTimer StartTimers(ServiceFolder folder)
        {
            // Attaching first stops MainClass's own timers and points it at this Func, so anything
            // the timers start works on this folder.
            folder.AttachToMainClass();
            LinuxInternTimer timer = new LinuxInternTimer(ref folder.Func);
            // the pre-check 5 s later would start the whole service
            timer.main_timer.Enabled = false;
            return timer;
        }

        [Fact]
        public void ScanmeFileStartsAScanAndIsRemoved()
        {
            using (ServiceFolder folder = new ServiceFolder())
            {
                LinuxInternTimer timer = StartTimers(folder);
                try
                {
                    // A 200 ms rescan interval makes the .scanme check run soon after the file
                    // appears. The scan must write the result and delete the flag.
                    timer.rescan_timer.Interval = 200;
                    string flag = Path.Combine(folder.Dir, ".scanme");
                    File.WriteAllText(flag, "");

                    Assert.True(ServiceFolder.WaitFor(() => File.Exists(folder.ResultFile)));
                    Assert.False(File.Exists(flag));
                    Assert.Contains("Die <.scanme> - Datei ist vorhanden --> Lokaler Scan wird gestartet", folder.Log);
                }
                finally
                {
                    ServiceFolder.StopTimers(timer);
                }
            }
        }

        [Fact]
        public void ScheduledScanRunsOnceWhenTheLastScanIsOlderThanScanAtDay()
        {
            // The short CHECK_INI_FILE_INTERVAL lets the scheduled check run several times within
            // the test.
            using (ServiceFolder folder = new ServiceFolder("LOG_MODE=3", "SCAN_MODE=1", "CHECK_INI_FILE=1", "CHECK_INI_FILE_INTERVAL=300"))
            {
                // AD_SCAN_AT_DAY=0.5 means half a day. The last-scan file lshw.xml is dated one
                // day back, so the first check finds it overdue, since 1 is greater than 0.5.
                File.WriteAllLines(Path.Combine(folder.Dir, "DRARIRALinuxSetting.ini"), new[] {
                    "AD_SCAN_ON_RESTART=0", "AD_SCAN_SCHEDULED=1", "AD_SCAN_AT_DAY=0.5", "AD_REGARD_TIMING=0" });
                string lastScan = Path.Combine(folder.Dir, "xml", "lshw.xml");
                Directory.CreateDirectory(Path.GetDirectoryName(lastScan));
                File.WriteAllText(lastScan, "");
                File.SetLastWriteTime(lastScan, DateTime.Now.AddDays(-1));

                LinuxInternTimer timer = StartTimers(folder);
                try
                {
                    Assert.True(ServiceFolder.WaitFor(() => File.Exists(folder.ResultFile)));
                    // After the result appears, 1.5 s more of checks must not log the overdue line
                    // again, so it must appear exactly once.
                    Thread.Sleep(1500);
                    Assert.Single(Regex.Matches(folder.Log, "ScanAtDay wurde überschritten"));
                }
                finally
                {
                    ServiceFolder.StopTimers(timer);
                }
            }
        }

        [Fact]
        public void TimeWindowAllowsScansOnlyBetweenFromAndTo()
        {
            using (ServiceFolder folder = new ServiceFolder())
            {
                DRARIRAHelpFunctions func = folder.Func;
                LinuxInternTimer timer = StartTimers(folder);
                // Only the static checkTimePoint is wanted, so the timers are stopped at once. It
                // takes no arguments; the window fields set on func by the lambda are what it is
                // expected to read.
                ServiceFolder.StopTimers(timer);
                MethodInfo checkTimePoint = typeof(LinuxInternTimer).GetMethod("checkTimePoint", BindingFlags.NonPublic | BindingFlags.Static);
                Func<string, string, string, bool> check = (timing, from, to) =>
                {
                    func.AD_REGARD_TIMING = timing;
                    func.AD_SCAN_TIME_FROM = from;
                    func.AD_SCAN_TIME_TO = to;
                    return (bool)checkTimePoint.Invoke(null, null);
                };
                // Before noon the window is 13:00–14:00, otherwise 01:00–02:00, so it never holds
                // the current hour. For example, at 09:30 it is 13:00–14:00.
                string outsideFrom = DateTime.Now.Hour < 12 ? "13:00" : "01:00";
                string outsideTo = DateTime.Now.Hour < 12 ? "1400" : "0200";

                // The whole-day window holds and the outside window does not. The "HHmm" form of
                // To is rewritten in the field, so "1400" becomes "14:00".
                Assert.True(check("1", "00:01", "23:59"));
                Assert.False(check("1", outsideFrom, outsideTo));
                Assert.Equal(outsideTo.Substring(0, 2) + ":" + outsideTo.Substring(2), func.AD_SCAN_TIME_TO);
                // With AD_REGARD_TIMING 0 the window is ignored. A From of "00:00" is expected to
                // pass as well.
                Assert.True(check("0", outsideFrom, outsideTo));
                Assert.True(check("1", "00:00", outsideTo));
                // a window across midnight that holds now: from two minutes after now to one minute after
                Assert.True(check("1", DateTime.Now.AddMinutes(2).ToString("HH:mm"), DateTime.Now.AddMinutes(1).ToString("HH:mm")));
                // An empty From is also expected to allow the scan.
                Assert.True(check("1", "", outsideTo));
            }
        }
    }
}
