/*
 * Shows a small window with the current key and lets the user overwrite it. On construction it
 * creates Data/Key.ini through Service if the file is missing, then shows the value from
 * Service.readKey in the text box. Clicking the button runs SaveKey, which passes the edited text
 * to ReplaceText. ReplaceText swaps the loaded key for the new text in the ini file, using a
 * temporary file. Success restarts the application; failure launches the ini file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace 相机DAT视频文件数据恢复
{
    public class GetRegCode : Form
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// This is the key as loaded at construction, and ReplaceText searches the file for exactly
        /// this text. If it is not found, nothing changes, yet success is still reported.
        /// </summary>
        private string nowKey;
        private TextBox txtReg;
        private Button btnReg;

        public GetRegCode()
        {
            InitializeComponent();
            nowKey = "";
            Service service = new Service();
            buildIniFile();
            this.nowKey = service.readKey();
            this.txtReg.Text = this.nowKey;
        }
        private void buildIniFile()
        {
            Service s = new Service();
            bool b = !File.Exists("Data/Key.ini");
            if (!b)
            {
                return;
            }
            s.buildIniFile();
        }

        private void SaveKey(object sender, EventArgs e)
        {
            string url = this.txtReg.Text;
            bool b1 = this.ReplaceText(url);
            if (!b1)
            {
                MessageBox.Show("修改失败！");
                Process.Start("Data/Key.ini");
                return;
            }
            MessageBox.Show("修改成功！");
            Application.Restart();
        }
        private bool ReplaceText(string newKey)
        {
            string path1 = @"Data/Key.ini";
            string tempPath = @"Data/Key.tmp";
            string old = nowKey;
            string news = newKey;

            try
            {
                StreamReader sr = new StreamReader(path1, Encoding.UTF8);
                string content = sr.ReadToEnd();
                // Every occurrence is replaced. An empty old key makes Replace throw, and the
                // catch turns that into false.
                string output = content.Replace(old, news);
                sr.Close();
                StreamWriter sw = new StreamWriter(tempPath, false, Encoding.UTF8);
                sw.Write(output);
                sw.Flush();
                sw.Close();

                // The original is overwritten only after the whole text has reached the temporary
                // file.
                File.Copy(tempPath, path1, true);
                File.Delete(tempPath);

                return true;
            }
            catch
            {
                return false;
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtReg = new System.Windows.Forms.TextBox();
            this.btnReg = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtReg
            // 
            this.txtReg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtReg.Location = new System.Drawing.Point(100, 26);
            this.txtReg.Name = "txtReg";
            this.txtReg.Size = new System.Drawing.Size(341, 21);
            this.txtReg.TabIndex = 0;
            this.txtReg.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnReg
            // 
            this.btnReg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnReg.Location = new System.Drawing.Point(228, 72);
            this.btnReg.Name = "btnReg";
            this.btnReg.Size = new System.Drawing.Size(87, 40);
            this.btnReg.TabIndex = 1;
            this.btnReg.Text = "成功!点我确定";
            this.btnReg.UseVisualStyleBackColor = true;
            this.btnReg.Click += new System.EventHandler(this.SaveKey);
            // 
            // GetRegCode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(522, 124);
            this.Controls.Add(this.btnReg);
            this.Controls.Add(this.txtReg);
            this.Name = "GetRegCode";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "复制！换行！粘贴！";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
