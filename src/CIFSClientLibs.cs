/*
 * Gives the scanner its access to the Windows share, with the way chosen on each call from the
 * scan-mode flags of the shared helper. IGEL mode and macOS mode work on a mounted folder, and
 * every other mode sends each action to smbclient. The public file operations (status line,
 * scheduler INI compare and copy, result upload) all end in putFile, getFile or runSmbClient. The
 * helper given to the constructor is kept in a static field, so every instance and every static
 * helper here uses the one passed last. The mount, unmount and ready methods let exceptions
 * through, while the other public methods log them at level 1 and return false.
 */
using System;
using System.IO;

namespace ADLinuxScanner
{
	/// <summary>
	/// Access to the Windows share AD_WIN_NETPATH (\\server\share\folder): on a Linux PC through
	/// smbclient, on IGEL and macOS through a mount of the whole path.
	/// </summary>
	public class CIFSClientLibs {
		/// <summary>
		/// Static, so each constructor call replaces it for all instances and for the static
		/// methods below.
		/// </summary>
		private static DRARIRAHelpFunctions drariraFunc;

		public CIFSClientLibs(ref DRARIRAHelpFunctions drariraFunc_ref)
		{
			drariraFunc = drariraFunc_ref;
		}

		public bool checkRemoteShare()
		{
			try {
				// IGEL is tested before macOS, so with both flags set the IGEL path is taken.
				// Because of ||, the mount is tried only when the ready check returns false.
				if(drariraFunc.IGEL_SCAN_MODE == 1) {
					return IsIGELShareReady() || MountIGELRemoteShare();
				}
				if(drariraFunc.MACOSX_SCAN_MODE == 1) {
					return IsMacOSShareReady() || MountMacOSRemoteShare();
				}
				// On a Linux PC a plain directory listing serves as the reachability test, and it
				// counts only when smbclient exits with 0.
				return runSmbClient("ls");
			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <checkRemoteShare>:" + ex.Message, 1);
			}
			return false;
		}

		public void writeMessageOnShare(string msg, int status)
		{
			// The status line goes through a temp file because putFile only copies or uploads
			// files; the finally removes it on every path.
			string tmp_file = Path.GetTempFileName();
			try {
				// Example: status 0 and msg "Scan ok" give STATUS_OK;<date time>;Scan ok, and any
				// nonzero status gives STATUS_ERROR.
				string line = (status == 0 ? "STATUS_OK" : "STATUS_ERROR") + ";" + drariraFunc.getCorrectDate() + ";" + msg;
				File.WriteAllText(tmp_file, line + Environment.NewLine);
				// The remote name carries the host name, so each host overwrites only its own
				// status file.
				if(!putFile(tmp_file, drariraFunc.HOST_NAME + "_status.txt")) {
					drariraFunc.write2log(" Fehler: Die Status-Meldung konnte nicht auf die SHARE geschrieben werden!", 1);
				}
			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <writeMessageOnShare>:" + ex.Message, 1);
			} finally {
				File.Delete(tmp_file);
			}
		}

		/// <summary>
		/// true when the local scheduler INI is missing or differs from the one on the share.
		/// </summary>
		public bool isSettingsFileNewer()
		{
			string tmp_file = Path.GetTempFileName();
			try {
				string config_file = drariraFunc.GetSettingsFileName();
				string local_file = drariraFunc.DRARIRA_SERVICE_DIR + drariraFunc.DIR_SEP + config_file;
				// When the download fails the result is false, so an unreachable share counts as
				// "no newer INI" and the local copy stays in use.
				if(!getFile(config_file, tmp_file)) {
					drariraFunc.write2log(" Fehler: Die INI-Datei [" + config_file + "] konnte nicht von der SHARE gelesen werden!", 1);
					return false;
				}
				// Whole-text comparison: any difference yields true, not only a newer file, and a
				// missing local copy always does.
				return !File.Exists(local_file) || File.ReadAllText(local_file) != File.ReadAllText(tmp_file);
			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <isSettingsFileNewer>:" + ex.Message, 1);
			} finally {
				File.Delete(tmp_file);
			}
			return false;
		}

		public bool copyINIFromShare(string file)
		{
			try {
				// The share file name is reused unchanged as the name in the service folder.
				return getFile(file, drariraFunc.DRARIRA_SERVICE_DIR + drariraFunc.DIR_SEP + file);
			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <copyINIFromShare>:" + ex.Message, 1);
			}
			return false;
		}

		public bool transferXMLFile(string local_path, string short_name)
		{
			try {
				return putFile(local_path, short_name);
			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <transferXMLFile>:" + ex.Message, 1);
			}
			return false;
		}

		public bool IsIGELShareReady()
		{
			// In /proc/mounts the mount point is a space-separated field, so the surrounding
			// spaces stop /mnt/a from matching /mnt/ab.
			return File.ReadAllText("/proc/mounts").Contains(" " + drariraFunc.DRARIRA_IGEL_MOUNT_POINT + " ");
		}

		public bool IsMacOSShareReady()
		{
			// Looks for the "on <mount point> " part of the mount listing. If mount cannot start,
			// RunCmd gives "", which reads as not ready.
			return drariraFunc.RunCmd("mount", "", true).Contains(" on " + drariraFunc.DRARIRA_MACOSX_MOUNT_POINT + " ");
		}

		public bool MountIGELRemoteShare()
		{
			Directory.CreateDirectory(drariraFunc.DRARIRA_IGEL_MOUNT_POINT);
			// An empty user selects the guest option; otherwise the user and password go into the
			// -o option string.
			string options = drariraFunc.AD_WIN_NETUSER == "" ? "guest" : "username=" + drariraFunc.AD_WIN_NETUSER + ",password=" + drariraFunc.AD_WIN_NETPWD;
			// Only exit code 0 counts; RunCmdAndGetExitcode returns -1 when mount cannot be
			// started.
			return drariraFunc.RunCmdAndGetExitcode("mount", "-t cifs " + quote("//" + getSharePath()) + " " + quote(drariraFunc.DRARIRA_IGEL_MOUNT_POINT) + " -o " + quote(options)) == 0;
		}

		public bool MountMacOSRemoteShare()
		{
			Directory.CreateDirectory(drariraFunc.DRARIRA_MACOSX_MOUNT_POINT);
			// The user and password are percent-encoded because they sit inside the URL, where
			// '@', ':' or '/' would split it. Example: a@b becomes a%40b.
			string user = drariraFunc.AD_WIN_NETUSER == "" ? "guest" : Uri.EscapeDataString(drariraFunc.AD_WIN_NETUSER);
			string url = "//" + user + ":" + Uri.EscapeDataString(drariraFunc.AD_WIN_NETPWD) + "@" + getSharePath();
			return drariraFunc.RunMacosxCmdAndGetExitcode("mount_smbfs", quote(url) + " " + quote(drariraFunc.DRARIRA_MACOSX_MOUNT_POINT)) == 0;
		}

		public bool UnmountIGELShare()
		{
			return drariraFunc.RunCmdAndGetExitcode("umount", quote(drariraFunc.DRARIRA_IGEL_MOUNT_POINT)) == 0;
		}

		public bool UnmountMacOSShare()
		{
			return drariraFunc.RunMacosxCmdAndGetExitcode("umount", quote(drariraFunc.DRARIRA_MACOSX_MOUNT_POINT)) == 0;
		}

		/// <summary>
		/// The mount point in IGEL and macOS mode, "" on a Linux PC (smbclient).
		/// </summary>
		private static string getMountPoint()
		{
			// Same IGEL-before-macOS order as checkRemoteShare, so both choose the same access
			// path.
			if(drariraFunc.IGEL_SCAN_MODE == 1) return drariraFunc.DRARIRA_IGEL_MOUNT_POINT;
			if(drariraFunc.MACOSX_SCAN_MODE == 1) return drariraFunc.DRARIRA_MACOSX_MOUNT_POINT;
			return "";
		}

		private static bool putFile(string local_path, string remote_name)
		{
			if(getMountPoint() != "") {
				// Overwrites an existing remote file. An exception from File.Copy reaches the
				// catch of the public caller.
				File.Copy(local_path, getMountPoint() + "/" + remote_name, true);
				return true;
			}
			return runSmbClient("put " + quoteSmb(local_path) + " " + quoteSmb(remote_name));
		}

		private static bool getFile(string remote_name, string local_path)
		{
			if(getMountPoint() != "") {
				// Checked first, so a missing remote file returns false instead of throwing.
				if(!File.Exists(getMountPoint() + "/" + remote_name)) return false;
				File.Copy(getMountPoint() + "/" + remote_name, local_path, true);
				return true;
			}
			// Returns true only when smbclient exits with 0 and the local file exists afterwards.
			return runSmbClient("get " + quoteSmb(remote_name) + " " + quoteSmb(local_path)) && File.Exists(local_path);
		}

		/// <summary>
		/// server/share/folder of AD_WIN_NETPATH, written with '/'.
		/// </summary>
		private static string getSharePath()
		{
			// Example: \\srv\share\dir\ becomes //srv/share/dir/ and then srv/share/dir after the
			// slashes are trimmed.
			return drariraFunc.AD_WIN_NETPATH.Replace('\\', '/').Trim('/');
		}

		/// <summary>
		/// Runs smbclient on //server/share with the folder as its directory; true on exit code 0.
		/// </summary>
		private static bool runSmbClient(string command)
		{
			// The split makes at most three parts, so deeper folders stay whole in the last one.
			// Example: srv/share/a/b gives srv, share and a/b, which runs against //srv/share with
			// -D a/b.
			string[] parts = getSharePath().Split(new char[] { '/' }, 3);
			string args = quote("//" + parts[0] + "/" + (parts.Length > 1 ? parts[1] : ""));
			// Without a user, -N makes smbclient skip the password prompt.
			if(drariraFunc.AD_WIN_NETUSER == "") {
				args += " -N";
			} else {
				// smbclient takes the user and password together as user%password.
				args += " -U " + quote(drariraFunc.AD_WIN_NETUSER + "%" + drariraFunc.AD_WIN_NETPWD);
			}
			if(parts.Length > 2) {
				args += " -D " + quote(parts[2]);
			}
			// The whole command, for example ls or put "x" "y", goes in as a single -c argument.
			int ret = drariraFunc.RunCmdAndGetExitcode("smbclient", args + " -c " + quote(command));
			if(ret != 0) {
				drariraFunc.write2log(" Fehler: smbclient [" + command + "] auf [" + drariraFunc.AD_WIN_NETPATH + "] endete mit [" + ret + "]", 1);
			}
			return ret == 0;
		}

		// one argument for the command line, which is split as a shell does
		private static string quote(string arg)
		{
			// Wraps the argument in single quotes and turns each ' into '\'' (close, escaped
			// quote, reopen). Example: it's becomes 'it'\''s'.
			return "'" + arg.Replace("'", "'\\''") + "'";
		}

		// a file name inside a smbclient command
		private static string quoteSmb(string name)
		{
			// The double quotes keep a name with spaces together as one smbclient argument.
			return "\"" + name + "\"";
		}
	}
}
