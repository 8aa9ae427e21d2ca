/*
 * Starts the program in one of two ways: exactly four arguments pass the folders, database name
 * and version ID to the main window and start its download, and any other count shows the window
 * for interactive use.
 */
using System.Windows;

namespace AccurateUpdata
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 无参数时显示主窗口；其他程序调用时：AccurateUpdate.exe 解压目录 下载目录 数据库名 版本ID
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var window = new MainWindow();
            if (e.Args.Length == 4)
            {
                // A non-numeric fourth argument leaves versionid at 0.
                int versionid;
                // 非数字时为0，由SetDownInfoData提示参数错误
                int.TryParse(e.Args[3], out versionid);
                window.SetDownInfoData(e.Args[0], e.Args[1], e.Args[2], versionid);
                window.ShowDownZipFile();
            }
            else
                window.Show();
        }
    }
}
