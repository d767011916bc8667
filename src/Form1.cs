/*
 * Builds the main window of a camera DAT video recovery tool. On start-up it reads a key through
 * Service, asks the remote API to start the app, log the link and return an authorization, and
 * shows the expiry time and remaining count from that reply. The user picks a DAT folder and a
 * save folder, which are copied into the shared Service fields datDir and saveDir. Recovery copies
 * each listed file's bytes to an .mp4 of the same base name and reports the names and sizes to the
 * API.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace 相机DAT视频文件数据恢复
{
    public class Form1 : Form
    {
        private const int appId = 1;
        private const int appVer = 1;
        private const string appName = "相机DAT视频文件数据恢复";
        private const string appToken = "YOUR_APP_TOKEN";
        /// <summary>
        /// Read from the application config and joined directly with endpoint names such as "act"
        /// or "use", so it needs a trailing separator.
        /// </summary>
        private string apiUrl = ConfigurationManager.AppSettings["apiUrl"];
        private System.ComponentModel.IContainer components;
        private string appKey;
        /// <summary>
        /// Holds datDir and saveDir as shared state; each handler copies the text boxes into them
        /// before calling Service.
        /// </summary>
        internal Service service = new Service();
        internal JsonGetAuth auth;
        internal TextBox txtDat;
        internal TextBox txtSave;
        internal ListBox lstFiles;
        internal Label lblAuth;
        internal Button btnRecover;
        private Button btnDat;
        private Button btnSave;
        private Button btnKey;
        private FolderBrowserDialog folderBrowser;

        public Form1()
        {
            InitializeComponent();
            // The key must be read before getAppAuth, which sends it.
            appKey = service.readIniFile();
            AppStart appStart = new AppStart();
            appStart.init(apiUrl + "act", appId, appVer);
            service.sendLinkLog(apiUrl + "link", appId, appVer, apiUrl, appToken);
            // Authorization is fetched only here, so the count checked in Recover is the one from
            // start-up.
            auth = appStart.getAppAuth(apiUrl, "auth", appKey, appId, appVer, appName, appToken);
            this.lblAuth.Text = "到期时间：" + auth.end_time + "    剩余次数：" + auth.remain_num;
        }
        private void ChooseDat(object sender, EventArgs e)
        {
            // One dialog serves both folder buttons, so it opens at whichever folder was last
            // chosen.
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                this.txtDat.Text = folderBrowser.SelectedPath;
                listFiles();
            }
        }
        internal void listFiles()
        {
            // datDir must be set before getFilesName is called, and the list is cleared so a new
            // folder does not add to the old names.
            service.datDir = this.txtDat.Text;
            this.lstFiles.Items.Clear();
            foreach (FileInfo file in service.getFilesName())
            {
                this.lstFiles.Items.Add(file.Name);
            }
        }
        private void ChooseSave(object sender, EventArgs e)
        {
            if (folderBrowser.ShowDialog() == DialogResult.OK)
            {
                this.txtSave.Text = folderBrowser.SelectedPath;
            }
        }
        private void Recover(object sender, EventArgs e)
        {
            service.datDir = this.txtDat.Text;
            service.saveDir = this.txtSave.Text;
            // A zero from checkDir ends the click before the count is checked.
            if (service.checkDir() == 0)
            {
                return;
            }
            if (auth.remain_num <= 0)
            {
                MessageBox.Show("剩余次数不足，请先获取授权！");
                return;
            }
            recover();
        }
        /// <summary>
        /// Skips both checks in Recover, so calling it directly recovers whatever is in datDir.
        /// Example: a.DAT of 11 bytes and bb.DAT of 12 bytes give a.mp4 and bb.mp4, then names
        /// "a.DAT|bb.DAT" and lengths "11|12".
        /// </summary>
        internal void recover()
        {
            List<string> names = new List<string>();
            List<string> lengths = new List<string>();
            foreach (FileInfo file in service.getFilesName())
            {
                string savePath = Path.Combine(service.saveDir, Path.GetFileNameWithoutExtension(file.Name) + ".mp4");
                service.saveFile(File.ReadAllBytes(file.FullName), savePath);
                names.Add(file.Name);
                lengths.Add(file.Length.ToString());
            }
            service.sendUseFiles(apiUrl + "use", appId, appVer, appKey, string.Join("|", names), string.Join("|", lengths), appToken);
            MessageBox.Show("已恢复" + names.Count + "个文件！");
        }
        private void OpenKey(object sender, EventArgs e)
        {
            new GetRegCode().ShowDialog();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both path boxes are read-only, so their text comes only from the folder dialog or from
        /// code.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtDat = new System.Windows.Forms.TextBox();
            this.btnDat = new System.Windows.Forms.Button();
            this.txtSave = new System.Windows.Forms.TextBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.lstFiles = new System.Windows.Forms.ListBox();
            this.lblAuth = new System.Windows.Forms.Label();
            this.btnKey = new System.Windows.Forms.Button();
            this.btnRecover = new System.Windows.Forms.Button();
            this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.SuspendLayout();
            // 
            // txtDat
            // 
            this.txtDat.Location = new System.Drawing.Point(12, 14);
            this.txtDat.Name = "txtDat";
            this.txtDat.ReadOnly = true;
            this.txtDat.Size = new System.Drawing.Size(400, 21);
            this.txtDat.TabIndex = 0;
            // 
            // btnDat
            // 
            this.btnDat.Location = new System.Drawing.Point(420, 12);
            this.btnDat.Name = "btnDat";
            this.btnDat.Size = new System.Drawing.Size(90, 25);
            this.btnDat.TabIndex = 1;
            this.btnDat.Text = "DAT目录";
            this.btnDat.UseVisualStyleBackColor = true;
            this.btnDat.Click += new System.EventHandler(this.ChooseDat);
            // 
            // txtSave
            // 
            this.txtSave.Location = new System.Drawing.Point(12, 45);
            this.txtSave.Name = "txtSave";
            this.txtSave.ReadOnly = true;
            this.txtSave.Size = new System.Drawing.Size(400, 21);
            this.txtSave.TabIndex = 2;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(420, 43);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(90, 25);
            this.btnSave.TabIndex = 3;
            this.btnSave.Text = "保存目录";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.ChooseSave);
            // 
            // lstFiles
            // 
            this.lstFiles.ItemHeight = 12;
            this.lstFiles.Location = new System.Drawing.Point(12, 76);
            this.lstFiles.Name = "lstFiles";
            this.lstFiles.Size = new System.Drawing.Size(498, 184);
            this.lstFiles.TabIndex = 4;
            // 
            // lblAuth
            // 
            this.lblAuth.AutoSize = true;
            this.lblAuth.Location = new System.Drawing.Point(12, 278);
            this.lblAuth.Name = "lblAuth";
            this.lblAuth.TabIndex = 5;
            // 
            // btnKey
            // 
            this.btnKey.Location = new System.Drawing.Point(324, 270);
            this.btnKey.Name = "btnKey";
            this.btnKey.Size = new System.Drawing.Size(90, 30);
            this.btnKey.TabIndex = 6;
            this.btnKey.Text = "注册码";
            this.btnKey.UseVisualStyleBackColor = true;
            this.btnKey.Click += new System.EventHandler(this.OpenKey);
            // 
            // btnRecover
            // 
            this.btnRecover.Location = new System.Drawing.Point(420, 270);
            this.btnRecover.Name = "btnRecover";
            this.btnRecover.Size = new System.Drawing.Size(90, 30);
            this.btnRecover.TabIndex = 7;
            this.btnRecover.Text = "开始恢复";
            this.btnRecover.UseVisualStyleBackColor = true;
            this.btnRecover.Click += new System.EventHandler(this.Recover);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(522, 312);
            this.Controls.Add(this.txtDat);
            this.Controls.Add(this.btnDat);
            this.Controls.Add(this.txtSave);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.lstFiles);
            this.Controls.Add(this.lblAuth);
            this.Controls.Add(this.btnKey);
            this.Controls.Add(this.btnRecover);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "相机DAT视频文件数据恢复";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
