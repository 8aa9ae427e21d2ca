/*
 * Holds the main window's state and runs the full-package job. The constructor loads the package
 * list from the current database. DownZipFile downloads the selected package off the UI thread,
 * saves a log row whether or not the download worked, and extracts the package only when UnZipPath
 * is set. DownloadFullFile has to run before InstallFullFile because its returned path is stored
 * in FullFilePath, which InstallFullFile reads. Each setter raises a change notification only when
 * the value differs.
 */
using AccurateUpdata.Data;
using AccurateUpdate;
using FluentFTP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Verson;

namespace AccurateUpdata
{
    /// <summary>
    /// 主窗口的数据：全量包列表、选中的包、下载与解压目录
    /// </summary>
    public class UpdataVM : ViewModelCore
    {
        private List<UpDataInfo> _infos;
        private UpDataInfo _selectData;
        private string _localPath;
        private string _unZipPath;

        /// <summary>
        /// Because LoadData runs here, constructing the view model already needs a working current
        /// database connection, even when only the FTP or unzip methods will be used.
        /// </summary>
        public UpdataVM()
        {
            LoadData();
        }

        /// <summary>
        /// 全量包列表
        /// </summary>
        public List<UpDataInfo> Infos
        {
            set
            {
                // Infos and SelectData compare references here, so changing items inside the same
                // list raises no notification.
                if (_infos != value)
                {
                    _infos = value;
                    RaisePropertyChanged("Infos");
                }
            }
            get { return _infos; }
        }

        /// <summary>
        /// 选中要下载的全量包
        /// </summary>
        public UpDataInfo SelectData
        {
            set
            {
                if (_selectData != value)
                {
                    _selectData = value;
                    RaisePropertyChanged("SelectData");
                }
            }
            get { return _selectData; }
        }

        /// <summary>
        /// 存放下载文件的本地文件夹
        /// </summary>
        public string LocalPath
        {
            set
            {
                if (_localPath != value)
                {
                    _localPath = value;
                    RaisePropertyChanged("LocalPath");
                }
            }
            get { return _localPath; }
        }

        /// <summary>
        /// 解压目录（其他程序调用时设置）
        /// </summary>
        public string UnZipPath
        {
            set
            {
                if (_unZipPath != value)
                {
                    _unZipPath = value;
                    RaisePropertyChanged("UnZipPath");
                }
            }
            get { return _unZipPath; }
        }

        /// <summary>
        /// 从当前数据库读取全量包列表
        /// </summary>
        public void LoadData()
        {
            Infos = DAL.GetData();
        }

        /// <summary>
        /// 从FTP下载全量包到LocalPath，返回本地文件路径
        /// </summary>
        internal string DownloadFullFile(UpDataInfo info)
        {
            // A null LocalPath makes Path.Combine throw before any FTP connection is opened.
            var localFile = Path.Combine(LocalPath, info.FullFileName);
            using (var ftp = DESCrypto.CreateFtp())
            {
                // The remote path is joined with '/', FTP's separator, whatever the local OS. Any
                // status other than Success, including a skipped transfer, becomes an exception,
                // so callers only receive a path for a completed download.
                if (ftp.DownloadFile(localFile, SysConfig.Instance.FtpFullUpgradeDir + "/" + info.FullFileName) != FtpStatus.Success)
                    throw new Exception("下载失败：" + info.FullFileName);
            }
            return localFile;
        }

        /// <summary>
        /// 解压全量包到UnZipPath，并写入该包的版本文件
        /// </summary>
        internal async Task InstallFullFile(UpDataInfo info)
        {
            await DESCrypto.UnZipFile(info.FullFilePath, UnZipPath);
            // The version file is written after extraction finishes, directly inside UnZipPath
            // under the name Utility.File, from the package's StartTime, Version and SubVersion.
            Utility.CreateVerFile(info.StartTime, info.Version, info.SubVersion, Path.Combine(UnZipPath, Utility.File));
        }

        /// <summary>
        /// 下载选中的全量包并记录日志；设置了解压目录时解压到该目录
        /// </summary>
        public async void DownZipFile()
        {
            // With no package selected, the application closes instead of showing an error.
            if (SelectData == null)
            {
                Application.Current.Shutdown();
                return;
            }
            var info = SelectData;
            // The save path is filled in before the download starts, so a failed attempt still
            // records where the file was meant to go.
            var log = new LogModel
            {
                VersionID = info.VersionID,
                DownLoadStartTime = DateTime.Now,
                SavePathFileName = Path.Combine(LocalPath, info.FullFileName)
            };
            try
            {
                // The inner try lets the log be saved on both success and failure. On failure
                // SuccessFlag keeps its default, the message goes into Remark, and the rethrow
                // skips extraction and reaches the outer catch.
                try
                {
                    // Task.Run keeps the blocking FTP transfer off the UI thread. The await then
                    // resumes on the UI context, so the later MessageBox and property reads happen
                    // there.
                    info.FullFilePath = await Task.Run(() => DownloadFullFile(info));
                    log.SuccessFlag = 1;
                }
                catch (Exception ex)
                {
                    log.Remark = ex.Message;
                    throw;
                }
                finally
                {
                    log.DownLoadEndTime = DateTime.Now;
                    // An exception from SaveLog reaches the outer catch and skips extraction, even
                    // after a successful download.
                    DAL.SaveLog(log);
                }

                // A blank or whitespace UnZipPath means download only, as in interactive use.
                if (!string.IsNullOrWhiteSpace(UnZipPath))
                {
                    await InstallFullFile(info);
                }
                MessageBox.Show("全量包下载完成", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
