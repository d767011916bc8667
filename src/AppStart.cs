/*
 * Runs the program's startup check against a remote server and its license request. init first
 * exits if no network is available, then posts the app id, token and version as a form and reads a
 * JSON reply. Depending on that reply, the program either keeps running, exits, or launches a
 * local update.exe once per link entry before exiting. getAppAuth separately posts license fields
 * with the machine name and returns the parsed reply object.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace 相机DAT视频文件数据恢复
{
    partial class AppStart
    {
        /// <summary>
        /// Both fields are set only in the constructor; stopAndUpdate sends token and passes
        /// updateUrl to the updater.
        /// </summary>
        private string token;
        private string updateUrl;
        public AppStart()
        {
            token = "YOUR_APP_TOKEN";
            updateUrl = "https://update.example/";
        }
        /// <summary>
        /// The network test must come first, because netTest exits the process before any request
        /// is attempted.
        /// </summary>
        public void init(string urlString, int appId, int appVer)
        {
            netTest();
            stopAndUpdate(urlString, appId, appVer);
        }
        private void netTest()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                MessageBox.Show("网络不可用，请检查网络连接！");
                Environment.Exit(0);
            }
        }
        private void stopAndUpdate(string urlString, int appId, int appVer)
        {

            FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string>{
                {"action",appId.ToString()},
                {"token",token},
                {"type",appVer.ToString()}
        });
            Service service = new Service();
            string jsonMsg = service.getHttpApi(urlString, content);
            JsonGetAct jsona = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonGetAct>(jsonMsg);
            // A null parse result only shows a message and lets startup continue.
            if (jsona == null)
            {
                MessageBox.Show("服务端错误");
            }
            else if (jsona.is_stop == "0")
            {
                MessageBox.Show("该程序已被远端停止使用！");
                Environment.Exit(0);
            }
            else
            {
                if (jsona.is_update == "0")
                {
                    string updatePath = Application.StartupPath + "\\update.exe";
                    if (File.Exists(updatePath) && jsona.link_info != null)
                    {
                        // link_info holds '|'-separated entries, and each entry holds
                        // '#'-separated parts.
                        string[] urls = jsona.link_info.Split('|');
                        for (int i = 0; i < urls.Length; i++)
                        {
                            string url = urls[i];
                            try
                            {
                                string[] tmpUrls = url.Split('#');
                                // An entry "a#b#c" starts update.exe with the argument "a#b#c#"
                                // followed by updateUrl. An entry with fewer than three parts
                                // throws, and the empty catch skips it.
                                Process.Start(updatePath, tmpUrls[0] + "#" + tmpUrls[1] + "#" + tmpUrls[2] + "#" + this.updateUrl);
                            }
                            catch
                            {
                            }
                        }
                        // The process exits after the loop even if every launch failed.
                        Environment.Exit(0);
                    }
                    else
                    {
                        MessageBox.Show("未找到更新程序，请前往官网下载最新版本！");
                        try
                        {
                            Process.Start(this.updateUrl);
                        }
                        catch
                        {
                            Process.Start("https://www.wps.cn/product/localdata", this.updateUrl);
                        }
                        Environment.Exit(0);
                    }
                }
            }
        }
        public JsonGetAuth getAppAuth(string url, string getAuth, string softKey, int softId, int softVer, string softName, string token)
        {
            string url_param = url + getAuth;
            FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<string, string>{
                {"soft_key",softKey},
                {"soft_id",softId.ToString()},
                {"soft_ver",softVer.ToString()},
                {"soft_name",softName},
                {"check_code",Environment.GetEnvironmentVariable("COMPUTERNAME")},
                {"token", token}
            });
            Service service = new Service();
            string jsonMsg = service.getHttpApi(url_param, content);
            // Neither empty-reply branch exits, so an empty reply still reaches deserialization.
            // Only a non-JSON reply ends the process.
            if (jsonMsg.Length == 0 && softKey == "")
            {
                MessageBox.Show("服务端错误");
            }
            else if (jsonMsg.Length == 0 && softKey != "")
            {
                MessageBox.Show("请更新最新版本的软件！");
            }
            else if (!JsonSplit.IsJson(jsonMsg))
            {
                MessageBox.Show("服务端返回数据格式错误！");
                Environment.Exit(0);
            }
            JsonGetAuth json = JsonConvert.DeserializeObject<JsonGetAuth>(jsonMsg);
            return json;
        }
    }
}
