using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ADLinuxScanner;
using Xunit;

// The classes keep their helper in static fields: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ADLinuxScanner.Tests
{
    /// <summary>
    /// A service folder in /tmp, laid out as the build output: ADLinuxScanner.conf and lshw/lshw.
    /// Func is made with the folder as working directory, as mono-service -d: starts the service.
    /// </summary>
    internal sealed class ServiceFolder : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "adl-test-" + Guid.NewGuid().ToString("N"));
        public DRARIRAHelpFunctions Func;

        public ServiceFolder(params string[] confLines)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "lshw"));
            Run("ln", "-s /usr/bin/lshw " + Path.Combine(Dir, "lshw", "lshw"));
            File.WriteAllLines(Path.Combine(Dir, "ADLinuxScanner.conf"), confLines.Length > 0 ? confLines : new[] { "LOG_MODE=3", "SCAN_MODE=1" });
            Directory.SetCurrentDirectory(Dir);
            Func = new DRARIRAHelpFunctions();
            // the connection settings of this test, beside a real /tmp/ADLinuxScannerSettings.ini
            Func.AD_WIN_TMP_FILE = Path.GetFileName(Dir) + ".ini";
            Func.readConfigFile();
        }

        public string SettingsFile => "/tmp/" + Func.AD_WIN_TMP_FILE;

        public string ResultFile => Path.Combine(Dir, "xml", Func.HOST_NAME + ".xml");

        public string Log
        {
            get
            {
                string path = Path.Combine(Dir, Func.LOG_FILE);
                return File.Exists(path) ? File.ReadAllText(path) : "";
            }
        }

        /// <summary>
        /// Lets MainClass work on Func; its own timer, made when it is first used, must not start a second service.
        /// </summary>
        public void AttachToMainClass()
        {
            StopTimers(MainClass.intTimer);
            MainClass.drariraFunc = Func;
        }

        public static void StopTimers(LinuxInternTimer timer)
        {
            timer.main_timer.Enabled = false;
            timer.config_timer.Enabled = false;
            timer.sched_timer.Enabled = false;
            timer.rescan_timer.Enabled = false;
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public static int Run(string cmd, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(cmd, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(Path.GetTempPath());
            File.Delete(SettingsFile);
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
