/*
 * Drives Form1, Service, AppStart and GetRegCode against the local stub server, which refuses
 * authorization and logs link and use calls to a temp file. Each test gets a fresh temp folder as
 * the working folder with a Data/Key.ini inside it. Message boxes are captured and closed by a
 * timer so that modal calls return, and their texts are compared exactly.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace 相机DAT视频文件数据恢复
{
    // One class, so the tests run one at a time: each works in a folder of its own as the working folder.
    public class ProgramTests
    {
        private static readonly string apiUrl = ConfigurationManager.AppSettings["apiUrl"];
        /// <summary>
        /// Shared by every test and only appended to, so assertions look for a matching line rather
        /// than the whole file.
        /// </summary>
        private static readonly string log = Path.GetTempFileName();
        private static readonly string today = DateTime.Now.ToString("yyyy-MM-dd");
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own random folder.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        static ProgramTests()
        {
            // Runs once for the test run; apps.txt is taken from the build output folder.
            Stub.Server.start(apiUrl, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apps.txt"), log);
        }

        public ProgramTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "Data"));
            // Relative paths such as Data/Key.ini then resolve inside this test's folder.
            Environment.CurrentDirectory = dir;
            File.WriteAllText("Data/Key.ini", "DAT_ReMvFileApp\n");
        }

        // Runs the action, closing each MessageBox it shows; returns their texts.
        private static List<string> boxes(Action action)
        {
            List<string> texts = new List<string>();
            // A Windows Forms timer ticks through the message loop that a modal box runs, so it
            // can close the box and let the action return.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Copied to a list first because closing a form changes OpenForms during the loop.
                // Relies on the box being a form type named MessageBoxForm with a private
                // msgbox_text field.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            timer.Start();
            // The finally stops the timer even when the action throws.
            try { action(); } finally { timer.Dispose(); }
            return texts;
        }

        private string folder(string name, params string[] files)
        {
            string path = Directory.CreateDirectory(Path.Combine(dir, name)).FullName;
            // Each file holds its own name plus " bytes", so "a.DAT" holds "a.DAT bytes" and
            // output can be matched to input.
            foreach (string file in files) File.WriteAllText(Path.Combine(path, file), file + " bytes");
            return path;
        }

        private Form1 startForm()
        {
            Form1 form = null;
            // Construction must show exactly this one box.
            Assert.Equal(new[] { "启动程序需要先运行Run.exe解锁程序！" }, boxes(() => form = new Form1()));
            return form;
        }

        [Fact]
        public void StartShowsAuthorizationAndRecoverIsRefused()
        {
            Form1 form = startForm();
            // Today and 0 both come from the stub's auth reply.
            Assert.Equal("到期时间：" + today + "    剩余次数：0", form.lblAuth.Text);
            Assert.Contains("link\tsoft_id=1&soft_ver=1&host_name=&url_string=" + apiUrl + "&api_Hash=YOUR_APP_TOKEN", File.ReadAllLines(log));
            form.Show();
            form.txtDat.Text = folder("dat", "a.DAT");
            form.txtSave.Text = folder("out");
            // The boxes are filled directly, bypassing the dialog; the refusal comes from
            // remain_num being 0, and nothing is written.
            Assert.Equal(new[] { "剩余次数不足，请先获取授权！" }, boxes(() => form.btnRecover.PerformClick()));
            Assert.Empty(Directory.GetFiles(form.txtSave.Text));
            form.txtSave.Text = "";
            // With an empty save path, checkDir stops the click before the count check runs.
            Assert.Equal(new[] { "未找到相机视频录像文件存储(DAT)目录，请确认相机已正确导出视频录像文件！" }, boxes(() => form.btnRecover.PerformClick()));
        }

        [Fact]
        public void KeyCheckKeepsDateAndRebuildsOtherwise()
        {
            Service service = new Service();
            File.WriteAllText("Data/Key.ini", "2024-02-29\n");
            // 2024-02-29 is a real leap day, so it is kept and no box is shown.
            Assert.Empty(boxes(() => Assert.Equal("2024-02-29", service.readIniFile())));
            // Each line is rebuilt to the bare key with one box: 2023 has no 29 February, the
            // second has a leading character, and the third is a key followed by extra text.
            foreach (string line in new[] { "2023-02-29", "x2023-04-01", "DAT_ReMvFileApp old key" })
            {
                File.WriteAllText("Data/Key.ini", line + "\n");
                Assert.Single(boxes(() => Assert.Equal("DAT_ReMvFileApp", service.readIniFile())));
                Assert.Equal(new[] { "DAT_ReMvFileApp" }, File.ReadAllLines("Data/Key.ini"));
            }
        }

        [Fact]
        public void EmptyDatFolderWarnsAndListsNothing()
        {
            Form1 form = startForm();
            form.txtDat.Text = folder("dat");
            // The warning comes from listing an empty folder, and the list stays empty.
            Assert.Equal(new[] { "未找到待数据恢复的文件，请确认相机已正确导出视频录像文件！" }, boxes(() => form.listFiles()));
            Assert.Empty(form.lstFiles.Items);
        }

        [Fact]
        public void RecoverySavesMp4AndReportsUse()
        {
            Form1 form = startForm();
            form.service.datDir = folder("dat", "a.DAT", "bb.DAT");
            form.service.saveDir = folder("out");
            // Calls recover directly to skip the refused count check.
            Assert.Equal(new[] { "已恢复2个文件！" }, boxes(() => form.recover()));
            Assert.Equal("a.DAT bytes", File.ReadAllText(Path.Combine(dir, "out", "a.mp4")));
            Assert.Equal("bb.DAT bytes", File.ReadAllText(Path.Combine(dir, "out", "bb.mp4")));
            FileInfo[] files = new DirectoryInfo(form.service.datDir).GetFiles();
            // The trailing "&" ensures the lengths field ends exactly there.
            Assert.Contains(File.ReadAllLines(log), line => line.StartsWith("use\t") && line.Contains(
                "&app_key=DAT_ReMvFileApp&files_name_record=" + string.Join("|", files.Select(f => f.Name)) +
                "&files_length_record=" + string.Join("|", files.Select(f => f.Length)) + "&"));
        }

        [Fact]
        public void ServiceCallsGoOnAndAuthorizationIsRefused()
        {
            AppStart appStart = new AppStart();
            appStart.init(apiUrl + "act", 1, 1);
            // The stub answers link with an empty body, so init pointed at it shows one error box.
            Assert.Equal(new[] { "服务端错误" }, boxes(() => appStart.init(apiUrl + "link", 1, 1)));
            JsonGetAuth auth = appStart.getAppAuth(apiUrl, "auth", "DAT_ReMvFileApp", 1, 1, "name", "YOUR_APP_TOKEN");
            Assert.Equal(0, auth.remain_num);
            Assert.Equal(today, auth.end_time);
        }

        [Fact]
        public void KeyFormEditsDataKeyIni()
        {
            File.WriteAllText("Data/Key.ini", "OLDKEY\nsecond\n");
            GetRegCode form = new GetRegCode();
            Assert.Equal("OLDKEY", ((TextBox)typeof(GetRegCode).GetField("txtReg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).Text);
            MethodInfo replaceText = typeof(GetRegCode).GetMethod("ReplaceText", BindingFlags.NonPublic | BindingFlags.Instance);
            // ReplaceText swaps only the first line and keeps the rest.
            Assert.True((bool)replaceText.Invoke(form, new object[] { "NEWKEY" }));
            Assert.Equal(new[] { "NEWKEY", "second" }, File.ReadAllLines("Data/Key.ini"));
            File.WriteAllText("Data/Key.ini", "\nsecond\n");
            // An empty first line makes it return false and leaves the file unchanged byte for
            // byte.
            Assert.False((bool)replaceText.Invoke(new GetRegCode(), new object[] { "NEWKEY" }));
            Assert.Equal("\nsecond\n", File.ReadAllText("Data/Key.ini"));
        }
    }
}
