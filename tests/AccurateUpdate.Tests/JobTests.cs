/*
 * Integration tests for each job against live database and FTP servers: listing full packages,
 * switching databases, downloading over FTP, extracting zips, rejecting entries that escape the
 * target folder, and writing the version file. Each database test seeds tables directly through
 * the DBUtils singleton before calling DAL. Each file test works in its own temporary folder from
 * NewFolder, so runs don't collide.
 */
using AccurateUpdata;
using AccurateUpdata.Data;
using FluentFTP;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Verson;
using Xunit;

// The tests share the databases and DBUtils' current connection.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AccurateUpdate.Tests
{
    /// <summary>
    /// One test a job, run against the MariaDB and FTP servers that services.sh starts.
    /// </summary>
    public class JobTests
    {
        private static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens. The folders are not removed
            // afterwards.
            var dir = Path.Combine(Path.GetTempPath(), "accurateupdate-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ListShowsTheThreeNewestFullPackages()
        {
            // Of the five rows, row 3 has the latest StartTime but UploadFullFlag 0 and no file
            // name. The other four are uploaded.
            DBUtils.GetInstance().ExecuteNonQuery(@"DELETE FROM tb_version_upgrade_info;
                INSERT INTO tb_version_upgrade_info (VersionID, Version, StartTime, UploadFullFlag, FullFileName, Content) VALUES
                (1, '1.0', '2026-01-01', 1, 'v1.zip', 'a'), (2, '2.0', '2026-03-01', 1, 'v2.zip', 'b'),
                (3, '3.0', '2026-05-01', 0, NULL, 'c'), (4, '4.0', '2026-02-01', 1, 'v4.zip', 'd'),
                (5, '5.0', '2026-04-01', 1, 'v5.zip', 'e');");

            // Of the uploaded rows 1, 2, 4 and 5, newest StartTime first gives 5, 2, 4, 1. Row 1,
            // the fourth and oldest, is cut, and row 3 is absent because it was never uploaded.
            Assert.Equal(new[] { 5, 2, 4 }, DAL.GetData().Select(i => i.VersionID));
        }

        [Fact]
        public void SwitchingDatabaseReadsThatDatabase()
        {
            // The DELETE runs first so that Single sees exactly one row in each database; {0}
            // receives the VersionID.
            const string insert = @"DELETE FROM tb_version_upgrade_info;
                INSERT INTO tb_version_upgrade_info (VersionID, Version, StartTime, UploadFullFlag, FullFileName, Content)
                VALUES ({0}, '1.0', '2026-01-01', 1, 'v.zip', 'x');";
            DBUtils.GetInstance().ExecuteNonQuery(string.Format(insert, 10));
            // Index 1 switches the shared connection, so 20 is written to the second database
            // while 10 stays in the first.
            DBUtils.GetInstance().SetSqlConnString(1);
            DBUtils.GetInstance().ExecuteNonQuery(string.Format(insert, 20));

            Assert.Equal(20, DAL.GetData().Single().VersionID);
            // Switching back to index 0 restores the connection the other tests use.
            DBUtils.GetInstance().SetSqlConnString(0);
            Assert.Equal(10, DAL.GetData().Single().VersionID);
        }

        [Fact]
        public void DownloadFetchesThePackageFromTheConfiguredFtpServer()
        {
            var dir = NewFolder();
            var package = Path.Combine(dir, "upload.zip");
            File.WriteAllText(package, "full package");
            using (var ftp = DESCrypto.CreateFtp())
                ftp.UploadFile(package, SysConfig.Instance.FtpFullUpgradeDir + "/test-full.zip", FtpRemoteExists.Overwrite, true);
            // The constructor's LoadData also runs here, so this FTP test needs the database too.
            var vm = new UpdataVM { LocalPath = dir };

            var local = vm.DownloadFullFile(new UpDataInfo { FullFileName = "test-full.zip" });

            Assert.Equal(Path.Combine(dir, "test-full.zip"), local);
            Assert.Equal("full package", File.ReadAllText(local));
            // A missing remote file fails either through a non-Success status or a FluentFTP
            // exception, and ThrowsAny accepts both.
            Assert.ThrowsAny<Exception>(() => vm.DownloadFullFile(new UpDataInfo { FullFileName = "missing.zip" }));
        }

        [Fact]
        public async Task UnZipFileExtractsThePackageAndDeletesIt()
        {
            var dir = NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "app", "sub"));
            File.WriteAllText(Path.Combine(dir, "app", "a.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "app", "sub", "b.txt"), "b");
            var zip = Path.Combine(dir, "app.zip");
            // Recursing with a null filter stores entries relative to the app folder, so a.txt and
            // sub/b.txt sit at the root of the zip.
            new FastZip().CreateZip(zip, Path.Combine(dir, "app"), true, null);
            var reports = new List<double>();

            // reports.Add receives each progress value, and the last one is expected to be 100.
            await DESCrypto.UnZipFile(zip, Path.Combine(dir, "out"), reports.Add);

            Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "out", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "out", "sub", "b.txt")));
            Assert.Equal(100, reports.Last());
            // Successful extraction also deletes the source zip.
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public async Task UnZipFileWritesNothingOutsideTheTargetFolder()
        {
            var dir = NewFolder();
            var zip = Path.Combine(dir, "bad.zip");
            using (var s = new ZipOutputStream(File.Create(zip)))
            {
                // The entry is written by hand because its name climbs out of the target folder,
                // which FastZip would not produce from a real directory.
                s.PutNextEntry(new ZipEntry("../outside.txt"));
                s.Write(new byte[] { 1 }, 0, 1);
            }

            await Assert.ThrowsAnyAsync<IOException>(() => DESCrypto.UnZipFile(zip, Path.Combine(dir, "out")));
            // dir is the parent of the out folder, so outside.txt would appear exactly here if the
            // entry had been extracted.
            Assert.False(File.Exists(Path.Combine(dir, "outside.txt")));
        }

        [Fact]
        public async Task PresetInstallWritesTheVersionFileThatGetVersionReads()
        {
            var dir = NewFolder();
            var zip = Path.Combine(dir, "app.zip");
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            // Without recursion and with the regex filter, only a.txt goes into the zip, and the
            // zip being created is left out.
            new FastZip().CreateZip(zip, dir, false, @"a\.txt$");
            var time = new DateTime(2026, 5, 1, 8, 30, 15);
            var vm = new UpdataVM { UnZipPath = Path.Combine(dir, "out") };

            await vm.InstallFullFile(new UpDataInfo { FullFilePath = zip, StartTime = time, Version = "102", SubVersion = "V1.0.2" });
            // GetVersion reads the file beside the running program.
            File.Copy(Path.Combine(dir, "out", Utility.File), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Utility.File), true);
            var version = Utility.GetVersion();

            // The date, Version and SubVersion all survive the round trip through the version
            // file.
            Assert.Equal(time, version.VerDateTime);
            Assert.Equal("102", version.Ver);
            Assert.Equal("V1.0.2", version.SubVer);
        }
    }
}
