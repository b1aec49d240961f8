/*
 * Checks both upload paths against the servers of the shared fixture: SMB through CIFSClientLibs
 * and WebDAV through WebDAVClient. It also checks the pull of the scheduler INI through
 * MainClass.readSettingsFromNetwork. Each test builds a ServiceFolder whose connection file
 * chooses the path through AD_SCAN_ConnectionType, 0 for SMB and 1 for WebDAV. Results are judged
 * by comparing files on both sides and by lines in the log.
 */
using System.IO;
using Xunit;

namespace ADLinuxScanner.Tests
{
    /// <summary>
    /// Jobs 4 to 7 and 12: the result handed to the SMB share or over WebDAV, the scheduler INI pulled from there.
    /// </summary>
    [Collection("ShareServers")]
    public class ShareTests
    {
        private readonly ShareServers servers;

        public ShareTests(ShareServers servers)
        {
            this.servers = servers;
        }

        /// <summary>
        /// The connection file must be written before readSettings runs; only then do its values
        /// reach Func. The conf lines sit in the folder and are read by the ServiceFolder
        /// constructor.
        /// </summary>
        private ServiceFolder Folder(params string[] settings)
        {
            ServiceFolder folder = new ServiceFolder("LOG_MODE=3", "SCAN_MODE=0", "CHECK_INI_FILE=1");
            File.WriteAllLines(folder.SettingsFile, settings);
            folder.Func.readSettings();
            return folder;
        }

        private ServiceFolder SmbFolder(string share = "adshare")
        {
            // The UNC path names the loopback server, the share and the inventory subfolder, so
            // uploads land in servers.ShareFolder. Any other share name points at a share the
            // server does not offer.
            return Folder(@"AD_WIN_NETPATH=\\127.0.0.1\" + share + @"\inventory", "AD_SCAN_ConnectionType=0");
        }

        private ServiceFolder WebDAVFolder(string pwd = ShareServers.WebDAVPwd)
        {
            // The default password is the server's own; any other value is refused with 401.
            return Folder("AD_SCAN_ConnectionType=1", "AD_SCAN_WebDAVUrl=" + servers.WebDAVUrl,
                "AD_SCAN_WebDAVUser=" + ShareServers.WebDAVUser, "AD_SCAN_WebDAVPwd=" + pwd);
        }

        /// <summary>
        /// Places a scheduler INI on the remote side and has MainClass pull it with true. The file
        /// must be copied into the service folder unchanged and its values loaded into Func. A
        /// status file named after the host must be written back, starting with STATUS_OK. A second
        /// call with false must find the local and remote copies identical and log no ERROR.
        /// </summary>
        private static void AssertSettingsPulled(ServiceFolder folder, string remoteFolder)
        {
            File.WriteAllLines(Path.Combine(remoteFolder, "DRARIRALinuxSetting.ini"), new[] {
                "AD_SCAN_ON_RESTART=1", "AD_SCAN_SCHEDULED=1", "AD_SCAN_AT_DAY=14", "AD_REGARD_TIMING=0" });
            // MainClass works on its static drariraFunc. Attaching points it at this folder's Func
            // and first stops MainClass's own timers.
            folder.AttachToMainClass();
            MainClass.readSettingsFromNetwork(true);

            Assert.True(File.Exists(Path.Combine(folder.Dir, "DRARIRALinuxSetting.ini")), folder.Log);
            Assert.Equal(File.ReadAllText(Path.Combine(remoteFolder, "DRARIRALinuxSetting.ini")),
                File.ReadAllText(Path.Combine(folder.Dir, "DRARIRALinuxSetting.ini")));
            Assert.Equal("14", folder.Func.AD_SCAN_AT_DAY);
            Assert.Equal("1", folder.Func.AD_SCAN_ON_RESTART);
            string status = File.ReadAllText(Path.Combine(remoteFolder, folder.Func.HOST_NAME + "_status.txt"));
            Assert.StartsWith("STATUS_OK;", status);
            Assert.Contains(";Installation von AD Linux Scanner erfolgreich abgeschlossen.", status);

            MainClass.readSettingsFromNetwork(false);
            Assert.Contains("Lokale- und Remote-Einstellungsdateien sind identisch.", folder.Log);
            Assert.DoesNotContain("ERROR", folder.Log);
        }

        [Fact]
        public void ScanResultIsHandedToTheSmbShare()
        {
            using (ServiceFolder folder = SmbFolder())
            {
                // runLocalScan writes the result to the local xml folder and then hands it over;
                // the remote copy must equal the local one.
                new DRARIRAScanner(ref folder.Func).runLocalScan();
                Assert.Equal(File.ReadAllText(folder.ResultFile), File.ReadAllText(Path.Combine(servers.ShareFolder, folder.Func.HOST_NAME + ".xml")));
                Assert.Contains("CIFS-Transfer an [" + folder.Func.AD_WIN_NETPATH + "] wurde erfolgreich abgeschlossen!", folder.Log);
            }
        }

        [Fact]
        public void SettingsArePulledFromTheSmbShare()
        {
            using (ServiceFolder folder = SmbFolder())
            {
                AssertSettingsPulled(folder, servers.ShareFolder);
            }
        }

        [Fact]
        public void UnreachableShareIsLoggedAndAnswersFalse()
        {
            using (ServiceFolder folder = SmbFolder("keineshare"))
            {
                // Against the missing share, every client call must answer false and no INI may
                // appear locally. readSettingsFromNetwork must then log the share as unreachable
                // instead of logging an ERROR of its own.
                CIFSClientLibs client = new CIFSClientLibs(ref folder.Func);
                Assert.False(client.checkRemoteShare());
                Assert.False(client.isSettingsFileNewer());
                Assert.False(client.copyINIFromShare("DRARIRALinuxSetting.ini"));
                Assert.False(client.transferXMLFile(folder.Dir + "/ADLinuxScanner.conf", "x.conf"));
                Assert.False(File.Exists(Path.Combine(folder.Dir, "DRARIRALinuxSetting.ini")));

                folder.AttachToMainClass();
                MainClass.readSettingsFromNetwork(true);
                Assert.Contains(@"Fehler: SHARE [\\127.0.0.1\keineshare\inventory] ist nicht erreichbar!", folder.Log);
                Assert.DoesNotContain("ERROR in <readSettingsFromNetwork>", folder.Log);
            }
        }

        [Fact]
        public void ScanResultIsHandedOverWebDAV()
        {
            using (ServiceFolder folder = WebDAVFolder())
            {
                new DRARIRAScanner(ref folder.Func).runLocalScan();
                Assert.Equal(File.ReadAllText(folder.ResultFile), File.ReadAllText(Path.Combine(servers.WebDAVFolder, folder.Func.HOST_NAME + ".xml")));
                Assert.Contains("WebDAV - Transfer an [" + servers.WebDAVUrl + "] wurde erfolgreich abgeschlossen!", folder.Log);
            }
        }

        [Fact]
        public void SettingsArePulledOverWebDAV()
        {
            using (ServiceFolder folder = WebDAVFolder())
            {
                AssertSettingsPulled(folder, servers.WebDAVFolder);
            }
        }

        [Fact]
        public void WrongPasswordOrStoppedServerAnswersFalse()
        {
            using (ServiceFolder folder = WebDAVFolder("falsch"))
            {
                WebDAVClient client = new WebDAVClient(ref folder.Func);
                // The server answers PROPFIND with 401 for the wrong password. The async calls are
                // waited on through Result.
                Assert.False(client.IsWebDAVServerReady().Result);
                Assert.False(client.CopyINIFromShare("DRARIRALinuxSetting.ini"));
                Assert.False(client.UploadFile2WebDAV(folder.Dir + "/ADLinuxScanner.conf").Result);
                Assert.Contains("ERROR in <IsWebDAVServerReady>:PROPFIND " + servers.WebDAVUrl + " = 401", folder.Log);

                // Loopback port 9 is expected to refuse connections, so IsSettingsFileNewer fails
                // on the connection and logs an ERROR.
                folder.Func.AD_SCAN_WebDAVUrl = "http://127.0.0.1:9/inventory/";
                Assert.False(client.IsSettingsFileNewer());
                Assert.Contains("ERROR in <IsSettingsFileNewer>:", folder.Log);
            }
        }

        [Fact]
        public void MacProfileIsRenamedAndHandedOverWebDAV()
        {
            using (ServiceFolder folder = WebDAVFolder())
            {
                // the profile script of a Mac writes DRARIRA_Profile.xml beside itself; here a script of the test does
                folder.Func.MACOSX_SCAN_MODE = 1;
                folder.Func.DRARIRA_MACOSX_SCRIPT = Path.Combine(folder.Dir, "profile.sh");
                folder.Func.DRARIRA_MACOSX_XML = Path.Combine(folder.Dir, "DRARIRA_Profile.xml");
                // The script writes "<plist/>" and a newline into DRARIRA_Profile.xml in its own
                // folder, which is the path set as DRARIRA_MACOSX_XML.
                File.WriteAllText(folder.Func.DRARIRA_MACOSX_SCRIPT, "echo '<plist/>' > \"$(dirname \"$0\")/DRARIRA_Profile.xml\"\n");

                // With MACOSX_SCAN_MODE 1 the scan runs the script. The profile must be gone
                // locally and must arrive on the server under the host's .xml name with the same
                // content.
                new DRARIRAScanner(ref folder.Func).runLocalScan();
                Assert.False(File.Exists(folder.Func.DRARIRA_MACOSX_XML));
                Assert.Equal("<plist/>\n", File.ReadAllText(Path.Combine(servers.WebDAVFolder, folder.Func.HOST_NAME + ".xml")));
            }
        }
    }
}
