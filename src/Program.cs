/*
 * Starts the Windows Forms app on an STA thread, enabling visual styles and running Form1 as the
 * main window.
 */
using System;

using System.Windows.Forms;
namespace 相机DAT视频文件数据恢复 {
	internal static class Program {
		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
        [STAThread]
		static void Main( ) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Form1());
		}
	}
}
