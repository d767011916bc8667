/*
 * Holds the source and output folder paths for the recovery form, lists the source folder's files
 * and writes recovered bytes to disk. It gates startup on Data/Key.ini, whose first line must be a
 * date. It also posts usage details, including the machine name, as form fields to web endpoints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Net.Http;

using System.Net;
using System.Text.RegularExpressions;
namespace 相机DAT视频文件数据恢复 {
	class Service {
		public string datDir;
		public string saveDir;
		private FileInfo[ ] getDirFiles ( string dirPath ) {
			DirectoryInfo dir = new DirectoryInfo(dirPath);
			FileInfo[ ] files = dir.GetFiles();
			return files;
		}
		/// <summary>
		/// Returns 1 when both folder paths are set, or shows a notice and returns 0 when either
		/// equals the empty string.
		/// </summary>
		public int checkDir ( ) {
			if (datDir == "" || saveDir == "") {
				MessageBox.Show("未找到相机视频录像文件存储(DAT)目录，请确认相机已正确导出视频录像文件！", "提示");
				return 0;
			}
			return 1;
		}
        /// <summary>
        /// Only warns, so callers still get the empty array back from getFilesName.
        /// </summary>
        private void checkHasFiles ( ) {
			FileInfo[ ] files = this.getDirFiles(datDir);
			if (files.Length == 0) {
				MessageBox.Show("未找到待数据恢复的文件，请确认相机已正确导出视频录像文件！");
			}
		}
		/// <summary>
		/// Lists the source folder twice, once for the empty check and once for the returned array.
		/// </summary>
		public System.IO.FileInfo[] getFilesName() {
			this.checkHasFiles();
			return this.getDirFiles(datDir);
		}
        public void saveFile(byte[] file, string savePath) {
			// FileMode.Create replaces any existing file at savePath.
			FileStream fs = new FileStream(savePath, FileMode.Create, FileAccess.Write);
			BinaryWriter w = new BinaryWriter(fs);
			w.Write(file);
			w.Close();
		}
		public void buildIniFile ( ) {
			// The path is relative, so it resolves against the process's current working
			// directory.
			FileStream fsW = new FileStream("Data/Key.ini",FileMode.OpenOrCreate, FileAccess.ReadWrite);
			StreamWriter sw = new StreamWriter(fsW);
			sw.WriteLine("DAT_ReMvFileApp");
			sw.Close();
		}
		public string readKey() {
			// Throws if Data/Key.ini does not exist, and returns null for an empty file.
			FileStream fsW = new FileStream("Data/Key.ini", FileMode.Open, FileAccess.Read);
			StreamReader sr = new StreamReader(fsW);
			string str = sr.ReadLine();
			sr.Close();
			return str;
		}
		public string readIniFile() {
			string str2 = readKey();
			// Matches a yyyy-M-d date with month-length and leap-year rules, for example 2024-2-29
			// passes but 2023-2-29 fails.
			string str = "^((((1[6-9]|[2-9]\\d)\\d{2})-(0?[13578]|1[02])-(0?[1-9"+
				"]|[12]\\d|3[01]))|(((1[6-9]|[2-9]\\d)\\d{2})-(0?[13456789]|1[012])-(0?[1-9]|[1"+
				"2]\\d|30))|(((1[6-9]|[2-9]\\d)\\d{2})-0?2-(0?[1-9]|1\\d|2[0-8]))|(((1[6-9]|[2]"+
				"[0-9])[02468][048])-0?2-29)|(((1[6-9]|[2]\\d)[13579][26])-0?2-29))$";
			// When the first line is not such a date, the key file is rewritten and its new first
			// line is returned instead.
			bool rl = !Regex.IsMatch(str2, str);
			if (rl) {
				MessageBox . Show("启动程序需要先运行Run.exe解锁程序！");
				File . Delete("Data/Key.ini");
				buildIniFile();
				str2 = readKey();
			}
			return str2;
		}
		public string getHttpApi ( string urlString, FormUrlEncodedContent content ) {
			// Sets TLS 1.2 for the whole process before sending the request.
			ServicePointManager . SecurityProtocol = SecurityProtocolType . Tls12;
			using (HttpClient client = new HttpClient())
			using (HttpResponseMessage httpResponseMessage = client.PostAsync(urlString, content).Result) {
				string str = httpResponseMessage.Content.ReadAsStringAsync().Result;
				return str;
			}
		}
		public void sendLinkLog(string apiUrl,int soft_id, int soft_ver, string urlString,string appToken)
		{
			string hostName = Environment.GetEnvironmentVariable("COMPUTERNAME");
			// Failures here propagate to the caller, unlike sendUseFiles, and the response text is
			// discarded.
			this.getHttpApi ( apiUrl, new FormUrlEncodedContent(
new Dictionary<string, string> {
{"soft_id", soft_id . ToString()},
                {
"soft_ver", soft_ver . ToString()
},
                {
"host_name", hostName
},
                {
"url_string", urlString
},
                {
"api_Hash", appToken
}
}
			) );
		}
		public void sendUseFiles(string apiUrl,int appId, int appVer, string appKey, string filesNameRecord, string filesLengthRecord, string appToken)
		{
			// The machine name is sent as the host_name field.
			string hostName = Environment.GetEnvironmentVariable("COMPUTERNAME");
			// Any failure while building or posting the form is swallowed, so the caller never
			// sees an error.
			try
			{
				FormUrlEncodedContent content = new FormUrlEncodedContent(
	new Dictionary<string, string> 
	{
					{"soft_id", appId . ToString()},
{"soft_ver", appVer . ToString()},
{"host_name", hostName},
{"app_key", appKey},
{"files_name_record", filesNameRecord},
{"files_length_record", filesLengthRecord},
{"api_Hash", appToken}
	}
				);
				this.getHttpApi ( apiUrl, content);
			}
			catch
			{
			}
		}
	}
}
