// Stand-in for the program's remote service, run on this machine: an HttpListener that answers
// act (stop/update), auth (always refuses, as a licence server stand-in) and logs link and use.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Stub
{
    public static class Server
    {
        private static Dictionary<string, string[]> apps = new Dictionary<string, string[]>();
        private static string logPath;

        // Stub.exe PREFIX [APPS_FILE] [LOG_FILE]
        public static void Main(string[] args)
        {
            start(args[0], args.Length > 1 ? args[1] : "apps.txt", args.Length > 2 ? args[2] : "stub.log");
            Thread.Sleep(Timeout.Infinite);
        }

        public static void start(string prefix, string appsFile, string logFile)
        {
            foreach (string line in File.ReadAllLines(appsFile).Where(l => l.Trim() != "" && !l.StartsWith("#")))
            {
                string[] fields = line.Split(' ');
                apps[fields[0]] = fields;
            }
            logPath = logFile;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() => { while (true) answer(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        private static void answer(HttpListenerContext context)
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            Dictionary<string, string> form = body.Split('&').Where(p => p != "").Select(p => p.Split('='))
                .ToDictionary(p => decode(p[0]), p => decode(p[1]));
            string path = context.Request.Url.AbsolutePath.TrimEnd('/');
            path = path.Substring(path.LastIndexOf('/') + 1);
            string json = "";
            if (path == "act")
            {
                string[] app;
                apps.TryGetValue(form["action"], out app);
                json = JsonConvert.SerializeObject(new
                {
                    app_id = form["action"],
                    is_stop = app != null && app[1] == "stopped" ? "0" : "1",
                    is_update = app != null && int.Parse(form["type"]) < int.Parse(app[2]) ? "0" : "1",
                    link_info = app != null && app.Length > 3 ? app[3] : null
                });
            }
            else if (path == "auth")
            {
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                json = JsonConvert.SerializeObject(new { creat_time = today, end_time = today, use_num = 0, remain_num = 0 });
            }
            else
            {
                File.AppendAllText(logPath, path + "\t" + string.Join("&", form.Select(p => p.Key + "=" + p.Value)) + "\n");
            }
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
