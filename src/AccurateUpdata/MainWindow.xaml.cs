/*
 * Window for fetching a full upgrade package. The user picks a database in the combo box, a
 * package from the view model's list and a local folder, then the download button runs CheckData
 * before asking the view model to download. Switching the combo box points the shared database
 * helper at another connection and reloads the list. Other code can instead call SetDownInfoData
 * to preselect the database, package and paths, then ShowDownZipFile to show the window and start
 * downloading at once.
 */
using AccurateUpdata.Data;
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace AccurateUpdata
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private UpdataVM _vm;
        public MainWindow()
        {
            InitializeComponent();
            // The initial index is set before SelectionChanged is subscribed, so this first
            // selection does not run the handler or reload data.
            this.cmbdb.Visibility = Visibility.Visible;
            this.cmbdb.Items.Add("eldelix");
            this.cmbdb.Items.Add("eldelix_dev");
            this.cmbdb.SelectedIndex = 0;
            this.cmbdb.SelectionChanged += cmbdb_SelectionChanged;
            _vm = new UpdataVM();
            this.DataContext = _vm;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckData())
                return;

            _vm.DownZipFile();

        }

        /// <summary>
        /// 检查下载数据
        /// </summary>
        /// <returns>true为成功,false为错误</returns>
        private bool CheckData()
        {
            if (_vm.SelectData == null)
            {
                MessageBox.Show("请选择要下载的全量文件", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            // Invalid characters are checked before emptiness; the ?. with == true makes a null
            // path count as having no bad characters, so null falls through to the whitespace
            // check below.
            if (System.IO.Path.GetInvalidPathChars().Any(a => _vm.LocalPath?.Contains(a) == true))
            {
                MessageBox.Show("请选择存放下载文件的本地文件夹有误", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            if (string.IsNullOrWhiteSpace(_vm.LocalPath))
            {
                MessageBox.Show("请选择存放下载文件的本地文件夹", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // A missing folder is offered for creation; answering No, or a creation failure whose
            // message is shown, rejects the data, while a successful creation accepts it with no
            // further checks.
            if (!System.IO.Directory.Exists(_vm.LocalPath))
            {
                if (MessageBox.Show("存放下载文件的本地方件夹不存在，是否创建", "问题", MessageBoxButton.YesNo, MessageBoxImage.Question)
                    == MessageBoxResult.Yes)
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(_vm.LocalPath);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "提示", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    return true;
                }
                else
                    return false;
            }
            return true;
        }

        private void Button_select_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderDialog.Description = "选择文件夹，将用来存新下载的全量包。";
            // Cancelling the dialog leaves the previously chosen LocalPath unchanged.
            if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _vm.LocalPath = folderDialog.SelectedPath;
            }
        }

        private void cmbdb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index picks the connection, so item order matters: 0 is "eldelix" and 1 is
            // "eldelix_dev". The string is set before LoadData so the list is read from the newly
            // chosen database.
            DBUtils.GetInstance().SetSqlConnString(cmbdb.SelectedIndex);
            _vm.LoadData();
        }

        /// <summary>
        /// 下载时，设置下载数据
        /// </summary>
        /// <param name="path"></param>
        /// <param name="filepath"></param>
        /// <param name="dbname"></param>
        /// <param name="versionid"></param>
        public void SetDownInfoData(string path, string filepath, string dbname, int versionid)
        {
            // Any blank argument, or a versionid of zero or less, shows a message and returns
            // without changing the selection or paths.
            if (string.IsNullOrWhiteSpace(path) || string.IsNullOrWhiteSpace(filepath)
                || string.IsNullOrWhiteSpace(dbname) || versionid<=0)
            {
                MessageBox.Show("调用参数错误，按确定将关闭", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // Changing SelectedIndex raises SelectionChanged, which switches the connection and
            // reloads Infos before the lookup below; for example, a dbname ending in "-dev"
            // selects index 1. If the index is already the target, no event fires and the current
            // list is searched.
            if (dbname.EndsWith("-dev"))
                this.cmbdb.SelectedIndex = 1;
            else
                this.cmbdb.SelectedIndex = 0;

            var item = _vm.Infos.FirstOrDefault(f => f.VersionID == versionid);
            if(item == null)
            {
                MessageBox.Show("没有找到要升级的程序包，按确定将关闭", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            _vm.SelectData = item;
            _vm.LocalPath = filepath;
            _vm.UnZipPath = path;
        }

        /// <summary>
        /// 显示后，开始下载
        /// </summary>
        internal void ShowDownZipFile()
        {
            this.Show();
            // CheckData is not run on this path, so the selection and paths set by SetDownInfoData
            // are used as they are.
            _vm.DownZipFile();
        }
    }
}
