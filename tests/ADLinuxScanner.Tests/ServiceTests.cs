/*
 * Runs the built service under mono-service in the foreground, with the test's service folder as
 * its working directory. The service is judged only through its log and result file: during
 * startup it must scan and reach the PCAP filter step, and on SIGTERM it must shut down in order.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ADLinuxScanner.Tests
{
    /// <summary>
    /// Job 1: the service as mono-service starts it, in a service folder of its own (needs root for the sniffer).
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void ServiceStartsScansWaitsForPacketsAndStopsOnSigterm()
        {
            using (ServiceFolder folder = new ServiceFolder("LOG_MODE=2", "SCAN_MODE=1"))
            {
                // the build output beside the tests (Assembly.Location may be a shadow copy without SharpPcap)
                string exe = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ADLinuxScanner.exe");
                // --no-daemon keeps the service as a child process whose Id can be signalled and
                // waited on. -d: makes the folder its working directory, so it finds the conf and
                // lshw there. -l: puts the lock file inside the folder, so Dispose deletes it with
                // the folder.
                ProcessStartInfo psi = new ProcessStartInfo("mono-service", "--no-daemon -d:" + folder.Dir + " -l:" + folder.Dir + "/service.lock " + exe);
                psi.UseShellExecute = false;
                using (Process service = Process.Start(psi))
                {
                    try
                    {
                        // Allows up to 60 seconds for the filter step. By then the startup scan
                        // must have written the result file, and the log must show SCAN_MODE 1.
                        Assert.True(ServiceFolder.WaitFor(() => folder.Log.Contains("Setze PCAP-Filter"), 60), folder.Log);
                        Assert.Matches(@"SCAN_MODE +:\t1", folder.Log);
                        Assert.True(File.Exists(folder.ResultFile));
                    }
                    finally
                    {
                        // Sends SIGTERM rather than calling Process.Kill, so the service runs its
                        // own shutdown. It then gets 20 seconds to exit.
                        ServiceFolder.Run("kill", "-TERM " + service.Id);
                        Assert.True(service.WaitForExit(20000));
                    }
                }
                string log = folder.Log;
                // The five-second start notice must come before the scan-on-start line. After
                // that, the log must show the sniffer and main timer being closed, the end line,
                // and no thread-abort message.
                Assert.True(log.IndexOf("Service wird in 5 Sekunden gestartet") < log.IndexOf("ScanOnStart --> Lokaler Scan wird gestartet"));
                Assert.Contains("Sniffer-Device wird geschlossen", log);
                Assert.Contains("Main-Timer wird deaktiviert", log);
                Assert.Contains("*** DRARIRA ADLinuxScanner wurde beendet ***", log);
                Assert.DoesNotContain("Thread was being aborted", log);
            }
        }
    }
}
