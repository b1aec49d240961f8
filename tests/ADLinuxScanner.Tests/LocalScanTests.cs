/*
 * xUnit tests of the local scan and of the helper's parsers and command runners. Tests that need
 * files use a ServiceFolder in a using block, reading its Func, Dir, ResultFile and Log. The
 * parser tests build a helper directly and check each computed value against fixed text. The scan
 * tests read live system state such as /proc/uptime and run real commands, so they need a Linux
 * host.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Xunit;

namespace ADLinuxScanner.Tests
{
    /// <summary>
    /// Job 3: the local scan into the result XML, and the parts of the scan that the helper gives.
    /// </summary>
    public class LocalScanTests
    {
        private static string TestData(string name)
        {
            // Test input files are looked up in a data folder next to the test binaries.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
        }

        [Fact]
        public void LocalScanLeavesResultWithCpusNicsOsAndProducts()
        {
            // LOG_MODE=3 is the highest level write2log filters on, so info messages are logged
            // for the assertions below.
            using (ServiceFolder folder = new ServiceFolder("LOG_MODE=3", "SCAN_MODE=1"))
            {
                new DRARIRAScanner(ref folder.Func).runLocalScan();

                XmlDocument result = new XmlDocument();
                result.Load(folder.ResultFile);
                XmlElement header = result.DocumentElement;
                Assert.Equal(folder.Func.HOST_NAME, header.GetAttribute("devid"));
                foreach (string section in new[] { "CPUS", "NACSNWCARD", "OS", "PRODUCTS" })
                {
                    Assert.True(header[section].HasChildNodes, section + " ist leer");
                }
                Assert.Equal("Linux", header["OS"]["OS"].GetAttribute("os_type").Split('/')[1]);
                Assert.True(File.Exists(Path.Combine(folder.Dir, "xml", "lshw.xml")));
                // A finished scan removes its own lock file.
                Assert.False(File.Exists(folder.Func.SCANNER_LOCKER));
                // SCAN_MODE=1 is expected to log the offline-mode message.
                Assert.Contains("da OfflineScanModus gesetzt ist", folder.Log);
                Assert.DoesNotContain("ERROR", folder.Log);

                // another scan holds the lock: no scan, and its lock stays
                File.WriteAllText(folder.Func.SCANNER_LOCKER, "");
                new DRARIRAScanner(ref folder.Func).runLocalScan();
                // When a lock already exists, runLocalScan neither scans nor removes it.
                Assert.True(File.Exists(folder.Func.SCANNER_LOCKER));
                Assert.Contains("da ein anderer Scan gerade läuft", folder.Log);
            }
        }

        [Fact]
        public void HeaderIpIsTheFirstAddressedNicAndOnlyNicsWithoutAddressAreDisabled()
        {
            using (ServiceFolder folder = new ServiceFolder())
            {
                DRARIRAScanner scanner = new DRARIRAScanner(ref folder.Func);
                XmlDocument result = new XmlDocument();
                result.Load(scanner.ParseLSHW(TestData("two_nics_lshw.xml")));

                // With AD_LIN_CLIENTIP unset, the header ip comes from the first NIC with an
                // address, lo here.
                Assert.Equal("127.0.0.1", result.DocumentElement.GetAttribute("ip"));
                XmlNodeList nacs = result.DocumentElement["NACS"].ChildNodes;
                Assert.Equal("lo", ((XmlElement)nacs[0]).GetAttribute("logicalname"));
                // IPEnabled holds the German words Wahr and Falsch for true and false.
                Assert.Equal("Wahr", ((XmlElement)nacs[0]).GetAttribute("IPEnabled"));
                Assert.Equal("Falsch", ((XmlElement)nacs[1]).GetAttribute("IPEnabled"));
                // 10 is the SMBIOS number of notebook, index 9 + 1 in chassisTypes.
                Assert.Equal("10", result.DocumentElement["CHASSISES"]["CHASSIS"]["ChassisTypes"].GetAttribute("Value"));

                folder.Func.AD_LIN_CLIENTIP = "10.1.2.3";
                // Once AD_LIN_CLIENTIP is set, it replaces the NIC address in the header.
                result.Load(scanner.ParseLSHW(TestData("two_nics_lshw.xml")));
                Assert.Equal("10.1.2.3", result.DocumentElement.GetAttribute("ip"));
            }
        }

        [Fact]
        public void LastBootUpTimeIsTheBootTimeOnTheTwentyFourHourClock()
        {
            using (ServiceFolder folder = new ServiceFolder())
            {
                XmlDocument result = new XmlDocument();
                result.Load(new DRARIRAScanner(ref folder.Func).ParseLSHW(TestData("two_nics_lshw.xml")));

                string uptime = File.ReadAllText("/proc/uptime").Split(' ')[0];
                // Boot time is now minus the uptime seconds. The ±10 s range below covers the
                // delay between the two readings and the rounding to whole seconds.
                DateTime boot = DateTime.Now.AddSeconds(-double.Parse(uptime, CultureInfo.InvariantCulture));
                // The HH in the format enforces the 24-hour clock this test is named for.
                DateTime written = DateTime.ParseExact(result.DocumentElement["OS"]["OS"].GetAttribute("LastBootUpTime"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                Assert.InRange((written - boot).TotalSeconds, -10, 10);
            }
        }

        [Fact]
        public void ReleaseTextsGiveTheFourKeys()
        {
            DRARIRAHelpFunctions func = new DRARIRAHelpFunctions();
            // Splitting at ':' and trimming removes the tabs from the values.
            var lsb = func.GetLSBRelease("Distributor ID:\tDebian\nDescription:\tDebian GNU/Linux 12 (bookworm)\nRelease:\t12\nCodename:\tbookworm\n");
            Assert.Equal(new[] { "Debian", "Debian GNU/Linux 12 (bookworm)", "12", "bookworm" },
                new[] { lsb["distributor"], lsb["description"], lsb["release"], lsb["codename"] });

            var igel = func.GetLSBRelease4IGEL("DISTRIB_ID=IGEL\nDISTRIB_RELEASE=11.08.200\nDISTRIB_DESCRIPTION=\"IGEL OS 11\"\n");
            // The quotes stay in the description, and the missing codename gives "".
            Assert.Equal(new[] { "IGEL", "\"IGEL OS 11\"", "11.08.200", "" },
                new[] { igel["distributor"], igel["description"], igel["release"], igel["codename"] });
            // Empty text gives "" for every key instead of throwing.
            Assert.Equal("", func.GetLSBRelease("")["distributor"]);
        }

        [Fact]
        public void DiskSizesComeFromDfAndFdiskOutput()
        {
            DRARIRAHelpFunctions func = new DRARIRAHelpFunctions();
            string df = "Filesystem     1K-blocks     Used Available Use% Mounted on\n" +
                        "/dev/sda1       41152736 12000000  27049180  31% /\n" +
                        "/dev/sda10        999999     1000      5000   1% /data\n";
            Assert.Equal((27049180L * 1024).ToString(), func.GetFree4Disk("/dev/sda1", df));
            // Checks that /dev/sda1 does not also match /dev/sda10.
            Assert.Equal((5000L * 1024).ToString(), func.GetFree4Disk("/dev/sda10", df));
            Assert.Equal("", func.GetFree4Disk("/dev/sdb1", df));

            string fdisk = "Disk /dev/sda: 238.47 GiB, 256060514304 bytes, 500118192 sectors\n" +
                           "Disk /dev/sdb: 1 GiB, 1073741824 bytes, 2097152 sectors\n";
            Assert.Equal("256060514304", func.GetSize4Disk("/dev/sda", fdisk));
            Assert.Equal("1073741824", func.GetSize4Disk("/dev/sdb", fdisk));
            Assert.Equal("", func.GetSize4Disk("/dev/sdc", fdisk));

            // 256060514304 / 8225280 = 31130.9, truncated to 31130.
            Assert.Equal("31130", func.getCyl4HDD("256060514304"));
        }

        [Fact]
        public void ChassisValuesGiveTheirSmbiosNumbers()
        {
            DRARIRAHelpFunctions func = new DRARIRAHelpFunctions();
            Assert.Equal("1", func.getChassisID4Type("other"));
            Assert.Equal("10", func.getChassisID4Type("notebook"));
            Assert.Equal("23", func.getChassisID4Type("rackmount"));
            Assert.Equal("36", func.getChassisID4Type("stick"));
            // An unknown chassis name falls back to 2.
            Assert.Equal("2", func.getChassisID4Type("spaceship"));
        }

        [Fact]
        public void CommandsRunWithoutShellAndFailuresAreLogged()
        {
            using (ServiceFolder folder = new ServiceFolder())
            {
                DRARIRAHelpFunctions func = folder.Func;
                // Without a shell, $HOME reaches printf unexpanded, and RunCmd keeps only the
                // first line.
                Assert.Equal("a b", func.RunCmd("printf", "'a b\\nzweite $HOME'"));
                Assert.Equal("a b\nzweite $HOME", func.RunCmd("printf", "'a b\\nzweite $HOME'", true));
                Assert.Equal("x", func.RunCmdWithPipe("printf", "' x \\n'"));
                // The exit code of the child comes through unchanged.
                Assert.Equal(3, func.RunCmdAndGetExitcode("sh", "-c 'exit 3'"));

                // A missing program gives "" and -1, and the error is logged.
                Assert.Equal("", func.RunCmd("/nicht/vorhanden"));
                Assert.Equal(-1, func.RunCmdAndGetExitcode("/nicht/vorhanden", ""));
                Assert.Contains("ERROR in <RunCmd>:", folder.Log);
            }
        }
    }
}
