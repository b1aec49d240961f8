/*
 * Mirrors the share operations of CIFSClientLibs over HTTP on the WebDAV folder: a PROPFIND probe,
 * a PUT of the host's status line, a GET that is compared with the local scheduler INI, a GET that
 * stores it, and a PUT of a file. Every request goes through sendRequest, which builds a new
 * HttpClient with Basic credentials from the helper and returns the response body or null, logging
 * under the caller's name. The synchronous methods block on that task with Wait or Result. The
 * helper is held in a static field shared by all instances.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace ADLinuxScanner
{
	/// <summary>
	/// Access to the WebDAV folder AD_SCAN_WebDAVUrl with Basic authentication.
	/// </summary>
	public class WebDAVClient {
		/// <summary>
		/// Static, so the helper passed last is the one every instance and sendRequest use.
		/// </summary>
		private static DRARIRAHelpFunctions drariraFunc;

		public WebDAVClient(ref DRARIRAHelpFunctions drariraFunc_ref)
		{
			drariraFunc = drariraFunc_ref;
		}

		public async Task<bool> IsWebDAVServerReady()
		{
			// Any success status counts as ready. Depth 0 asks only about the folder itself.
			return await sendRequest("PROPFIND", null, null, "IsWebDAVServerReady").ConfigureAwait(false) != null;
		}

		public void writeMessageOnShare(string msg, int status)
		{
			string line = (status == 0 ? "STATUS_OK" : "STATUS_ERROR") + ";" + drariraFunc.getCorrectDate() + ";" + msg + Environment.NewLine;
			// Blocks until the PUT ends. A failure is logged inside sendRequest, which returns
			// null instead of throwing.
			sendRequest("PUT", drariraFunc.HOST_NAME + "_status.txt", new StringContent(line), "writeMessageOnShare").Wait();
		}

		/// <summary>
		/// true when the local scheduler INI is missing or differs from the one on the server.
		/// </summary>
		public bool IsSettingsFileNewer()
		{
			try {
				string config_file = drariraFunc.GetSettingsFileName();
				string local_file = drariraFunc.DRARIRA_SERVICE_DIR + drariraFunc.DIR_SEP + config_file;
				byte[] remote = sendRequest("GET", config_file, null, "IsSettingsFileNewer").Result;
				// Compares the bytes through their Base64 strings, so any difference counts. A
				// failed GET gives false, so the local INI stays in use.
				return remote != null && (!File.Exists(local_file) || Convert.ToBase64String(File.ReadAllBytes(local_file)) != Convert.ToBase64String(remote));
			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <IsSettingsFileNewer>:" + ex.Message, 1);
			}
			return false;
		}

		public bool CopyINIFromShare(string file)
		{
			try {
				byte[] remote = sendRequest("GET", file, null, "CopyINIFromShare").Result;
				if(remote != null) {
					// The server file name is reused as the local name in the service folder.
					File.WriteAllBytes(drariraFunc.DRARIRA_SERVICE_DIR + drariraFunc.DIR_SEP + file, remote);
					return true;
				}
			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <CopyINIFromShare>:" + ex.Message, 1);
			}
			return false;
		}

		public async Task<bool> UploadFile2WebDAV(string path)
		{
			try {
				HttpContent content = new ByteArrayContent(File.ReadAllBytes(path));
				// The remote name is the local file name without its folder.
				return await sendRequest("PUT", Path.GetFileName(path), content, "UploadFile2WebDAV").ConfigureAwait(false) != null;
			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <UploadFile2WebDAV>:" + ex.Message, 1);
			}
			return false;
		}

		/// <summary>
		/// Sends method with the credentials to the folder URL, or to file_name in it; the body of the
		/// answer, or null when it failed (logged as the caller's error).
		/// </summary>
		private static async Task<byte[]> sendRequest(string method, string file_name, HttpContent content, string caller)
		{
			try {
				string url = drariraFunc.AD_SCAN_WebDAVUrl;
				if(file_name != null) {
					// TrimEnd prevents a double slash, and the name is percent-encoded, so a space
					// becomes %20.
					url = url.TrimEnd('/') + "/" + Uri.EscapeDataString(file_name);
				}
				using(HttpClient client = new HttpClient())
				using(HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url)) {
					string credentials = drariraFunc.AD_SCAN_WebDAVUser + ":" + drariraFunc.AD_SCAN_WebDAVPwd;
					// Basic authentication sends Base64 of the UTF-8 text user:password.
					request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
					if(method == "PROPFIND") {
						request.Headers.Add("Depth", "0");
					}
					// Null for GET and PROPFIND, so those requests carry no body.
					request.Content = content;
					using(HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false)) {
						if(response.IsSuccessStatusCode) {
							// Any 2xx answer returns its body. An empty body gives an empty array,
							// which callers still treat as success because it is not null.
							return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						}
						drariraFunc.write2log("ERROR in <" + caller + ">:" + method + " " + url + " = " + (int)response.StatusCode + " " + response.ReasonPhrase, 1);
					}
				}
			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <" + caller + ">:" + ex.Message, 1);
			}
			return null;
		}
	}
}
