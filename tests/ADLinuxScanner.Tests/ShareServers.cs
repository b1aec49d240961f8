/*
 * Starts a Samba daemon and an rclone WebDAV server as child processes on loopback, each serving
 * its own folder under a temp root. The constructor returns only once both accept TCP connections.
 * As the fixture of the "ShareServers" collection, one instance is shared by the test classes in
 * that collection. Tests write into ShareFolder or WebDAVFolder to place remote files, and read
 * there what the scanner uploaded. Dispose kills both servers and deletes the root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace ADLinuxScanner.Tests
{
    /// <summary>
    /// The inventory server's side for the tests: Debian's Samba with the share "adshare" (guest, writable)
    /// and rclone serving WebDAV with user and password, both on 127.0.0.1 in a temp folder.
    /// </summary>
    public sealed class ShareServers : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "adl-servers-" + Guid.NewGuid().ToString("N"));
        public const string WebDAVUser = "admanager";
        public const string WebDAVPwd = "inventar";
        public readonly string WebDAVUrl;
        private readonly Process smbd;
        private readonly Process rclone;

        public string ShareFolder => Path.Combine(Root, "share", "inventory");
        public string WebDAVFolder => Path.Combine(Root, "webdav", "inventory");

        public ShareServers()
        {
            // smbd's lock, state, cache, private and pid directories all point into this folder
            // under Root, so Dispose removes them with it.
            string state = Path.Combine(Root, "samba");
            Directory.CreateDirectory(state);
            Directory.CreateDirectory(ShareFolder);
            Directory.CreateDirectory(WebDAVFolder);
            File.WriteAllText(Path.Combine(state, "smb.conf"), string.Join("\n", new[] {
                "[global]", "interfaces = 127.0.0.1", "bind interfaces only = yes", "smb ports = 445",
                "server role = standalone server", "map to guest = Bad User", "load printers = no", "disable spoolss = yes",
                "lock directory = " + state, "state directory = " + state, "cache directory = " + state,
                "private dir = " + state, "pid directory = " + state, "ncalrpc dir = " + state + "/ncalrpc",
                "log file = " + state + "/log.smbd",
                "[adshare]", "path = " + Path.Combine(Root, "share"), "read only = no", "guest ok = yes", "force user = root", "" }));
            smbd = Start("smbd", "--foreground --no-process-group -s " + Path.Combine(state, "smb.conf"));

            // rclone serves Root/webdav as the URL root, so /inventory/ on this port is
            // WebDAVFolder.
            int port = FreePort();
            WebDAVUrl = "http://127.0.0.1:" + port + "/inventory/";
            // --dir-cache-time 0s makes listings reflect files the tests write directly, and
            // --config /dev/null keeps rclone from reading a user config.
            rclone = Start("rclone", "serve webdav " + Path.Combine(Root, "webdav") + " --addr 127.0.0.1:" + port +
                " --user " + WebDAVUser + " --pass " + WebDAVPwd + " --dir-cache-time 0s --config /dev/null");

            // Port 445 and the WebDAV port must both accept connections within WaitFor's 30
            // seconds. Otherwise both processes are killed and the fixture fails to build.
            if (!ServiceFolder.WaitFor(() => Listens(445) && Listens(port)))
            {
                Dispose();
                throw new InvalidOperationException("smbd or rclone did not start");
            }
        }

        private static Process Start(string cmd, string args)
        {
            return Process.Start(new ProcessStartInfo(cmd, args) { UseShellExecute = false });
        }

        /// <summary>
        /// Binding to port 0 lets the OS choose a free port, which is read back from LocalEndpoint.
        /// The listener is then stopped so rclone can bind that port.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A successful TCP connect counts as ready; a refused connect throws SocketException and
        /// answers false.
        /// </summary>
        private static bool Listens(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Only processes still running are killed, each given 5 seconds to exit. The root is
        /// deleted last, and an IOException while deleting it is ignored.
        /// </summary>
        public void Dispose()
        {
            foreach (Process p in new[] { smbd, rclone })
            {
                if (p != null && !p.HasExited)
                {
                    p.Kill();
                    p.WaitForExit(5000);
                }
            }
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// Classes marked [Collection("ShareServers")] receive the one ShareServers instance through
    /// their constructor.
    /// </summary>
    [CollectionDefinition("ShareServers")]
    public class ShareServersCollection : ICollectionFixture<ShareServers> { }
}
