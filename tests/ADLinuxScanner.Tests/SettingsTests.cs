/*
 * Exercises the readers of DRARIRAHelpFunctions on files laid out by a ServiceFolder.
 * readConfigFile reads the local conf, readSettings the connection INI in /tmp, and
 * readScannerTimerSettings with checkFirstStart the scheduler INI; write2log is checked for level
 * filtering. The ServiceFolder constructor has already called readConfigFile on the lines each
 * test passes, so the fields can be checked at once.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ADLinuxScanner.Tests
{
    /// <summary>
    /// Job 2: the local conf, the connection settings in /tmp, the scheduler INI and the log.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void ConfIsReadAndLogKeepsOnlyLevelsUpToLogMode()
        {
            // The conf mixes '#' and ';' comment lines with a key that has spaces around both name
            // and value. CHECK_INI_FILE_INTERVAL lands in the field spelled
            // CHECK_INI_FILE_INTERVALL, and IGEL_SCAN and MACOSX_SCAN fill the *_SCAN_MODE fields.
            using (ServiceFolder folder = new ServiceFolder(
                "# lokale Einstellungen", "; Kommentar", "LOG_FILE_NAME=test.log", "LOG_MODE=2", "SCAN_MODE=1",
                "CHECK_INI_FILE=1", "CHECK_INI_FILE_INTERVAL=5000", " IGEL_SCAN = 1 ", "MACOSX_SCAN=0"))
            {
                DRARIRAHelpFunctions func = folder.Func;
                Assert.Equal("test.log", func.LOG_FILE);
                Assert.Equal(2, func.LOG_MODE);
                Assert.Equal(1, func.SCAN_MODE);
                Assert.Equal(1, func.CHECK_INI_FILE);
                Assert.Equal(5000, func.CHECK_INI_FILE_INTERVALL);
                Assert.Equal(1, func.IGEL_SCAN_MODE);
                Assert.Equal(0, func.MACOSX_SCAN_MODE);

                // With LOG_MODE 2, levels 1 and 2 are written and level 3 is dropped. Each line
                // gets a "yyyy-MM-dd HH:mm:ss" stamp and a space, so " Fehler-Zeile" follows the
                // time with two spaces.
                func.write2log(" Fehler-Zeile", 1);
                func.write2log(" Debug-Zeile", 2);
                func.write2log(" Info-Zeile", 3);
                string log = File.ReadAllText(Path.Combine(folder.Dir, "test.log"));
                Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d  Fehler-Zeile$", RegexOptions.Multiline), log);
                Assert.Contains(" Debug-Zeile", log);
                Assert.DoesNotContain("Info-Zeile", log);
            }
        }

        [Fact]
        public void MissingConfOrKeyOrBadNumberLeavesValues()
        {
            // SCAN_MODE=x is not a number, so an ERROR line is expected and SCAN_MODE stays 0.
            // LOG_MODE, from the line before it, still takes effect, and LOG_FILE keeps its
            // default name.
            using (ServiceFolder folder = new ServiceFolder("LOG_MODE=3", "SCAN_MODE=x", "CHECK_INI_FILE=1"))
            {
                DRARIRAHelpFunctions func = folder.Func;
                Assert.Equal(3, func.LOG_MODE);
                Assert.Equal(0, func.SCAN_MODE);
                Assert.Contains("ERROR in <readConfigFile>:", folder.Log);
                Assert.Equal("drarira_linux_scanner.log", func.LOG_FILE);

                // With the conf file gone, rereading keeps the values already held.
                File.Delete(Path.Combine(folder.Dir, "ADLinuxScanner.conf"));
                func.readConfigFile();
                Assert.Equal(3, func.LOG_MODE);

                // No connection file exists in /tmp for this folder, so readSettings leaves
                // AD_WIN_NETPATH as it was set and AD_LIN_UDPPORT at 44000.
                func.AD_WIN_NETPATH = @"\\server\share";
                func.readSettings();
                Assert.Equal(@"\\server\share", func.AD_WIN_NETPATH);
                Assert.Equal("44000", func.AD_LIN_UDPPORT);
            }
        }

        [Fact]
        public void ConnectionSettingsFillFieldsAndNoPasswordIsLogged()
        {
            using (ServiceFolder folder = new ServiceFolder("LOG_MODE=2"))
            {
                // These values contain '=', '$', backslashes and a URL with a query, and each must
                // arrive unchanged. The line is split only at its first '=', so a value may itself
                // contain '='.
                File.WriteAllLines(folder.SettingsFile, new[] {
                    "AD_COMPANY=Firma GmbH", @"AD_WIN_NETPATH=\\inventar\ad$\scans", "AD_WIN_NETUSER=scanner",
                    "AD_WIN_NETPWD=geheim=1", "AD_LIN_UDPPORT=44123", "AD_LIN_CLIENTIP=10.0.0.5",
                    "AD_SCAN_ConnectionType=1", "AD_SCAN_WebDAVUrl=http://localhost/dav/?a=b", "AD_SCAN_WebDAVUser=dav",
                    "AD_SCAN_WebDAVPwd=davgeheim" });
                DRARIRAHelpFunctions func = folder.Func;
                func.readSettings();
                // printRemoteSettings writes each setting as its name, padding, a colon and a tab.
                // The path must appear in the log, but neither password value may.
                func.printRemoteSettings();

                Assert.Equal("Firma GmbH", func.AD_COMPANY);
                Assert.Equal(@"\\inventar\ad$\scans", func.AD_WIN_NETPATH);
                Assert.Equal("scanner", func.AD_WIN_NETUSER);
                Assert.Equal("geheim=1", func.AD_WIN_NETPWD);
                Assert.Equal("44123", func.AD_LIN_UDPPORT);
                Assert.Equal("10.0.0.5", func.AD_LIN_CLIENTIP);
                Assert.Equal("1", func.AD_SCAN_ConnectionType);
                Assert.Equal("http://localhost/dav/?a=b", func.AD_SCAN_WebDAVUrl);
                Assert.Equal("dav", func.AD_SCAN_WebDAVUser);
                Assert.Equal("davgeheim", func.AD_SCAN_WebDAVPwd);
                Assert.Contains("AD_WIN_NETPATH         :\t" + @"\\inventar\ad$\scans", folder.Log);
                Assert.DoesNotContain("geheim=1", folder.Log);
                Assert.DoesNotContain("davgeheim", folder.Log);
            }
        }

        [Fact]
        public void SchedulerIniOfTheScanModeIsReadFromTheServiceFolder()
        {
            using (ServiceFolder folder = new ServiceFolder())
            {
                DRARIRAHelpFunctions func = folder.Func;
                // No scheduler INI exists yet, so checkFirstStart answers true. Once the INI is
                // written it answers false.
                Assert.True(func.checkFirstStart());
                File.WriteAllLines(Path.Combine(folder.Dir, "DRARIRALinuxSetting.ini"), new[] {
                    "AD_SCAN_ON_RESTART=1", "AD_SCAN_SCHEDULED=1", "AD_SCAN_AT_DAY=7", "AD_REGARD_TIMING=1",
                    "AD_SCAN_TIME_FROM=08:00", "AD_SCAN_TIME_TO=1700" });
                File.WriteAllLines(Path.Combine(folder.Dir, "FCSIGELSetting.ini"), new[] { "AD_SCAN_AT_DAY=3" });

                Assert.False(func.checkFirstStart());
                // Values are kept as written: "08:00" and "1700" are not reformatted on reading.
                func.readScannerTimerSettings();
                Assert.Equal(new[] { "1", "1", "7", "1", "08:00", "1700" }, new[] { func.AD_SCAN_ON_RESTART,
                    func.AD_SCAN_SCHEDULED, func.AD_SCAN_AT_DAY, func.AD_REGARD_TIMING, func.AD_SCAN_TIME_FROM, func.AD_SCAN_TIME_TO });

                // With IGEL_SCAN_MODE 1 the IGEL INI is read instead. AD_SCAN_AT_DAY becomes 3,
                // while AD_SCAN_TIME_FROM, which that file lacks, keeps "08:00" from the earlier
                // read.
                func.IGEL_SCAN_MODE = 1;
                func.readScannerTimerSettings();
                Assert.Equal("3", func.AD_SCAN_AT_DAY);
                Assert.Equal("08:00", func.AD_SCAN_TIME_FROM);
                // checkFirstStart follows the same choice of file: with the IGEL INI deleted it
                // answers true, although DRARIRALinuxSetting.ini is still there.
                File.Delete(Path.Combine(folder.Dir, "FCSIGELSetting.ini"));
                Assert.True(func.checkFirstStart());
            }
        }
    }
}
