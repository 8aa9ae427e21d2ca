/*
 * Reads upgrade records and system settings from the MySQL database and writes download log rows,
 * all through DBUtils. GetData and SaveLog each open their own connection and dispose it when
 * done, while GetSysData goes through DBUtils.GetDataTable. SysConfig is created once, on first
 * use, and its constructor loads the whole tb_sys_config table a single time and copies the FTP
 * settings out of it. Values changed in the database after that are not seen by this process.
 * DESCrypto.CreateFtp takes its address and credentials from that instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using AccurateUpdate;

namespace AccurateUpdata
{
    public class DAL
    {


        /// <summary>
        /// Returns at most three rows of tb_version_upgrade_info with uploadfullflag = 1, newest
        /// StartTime first. An empty result gives an empty list, not null.
        /// </summary>
        public static List<Data.UpDataInfo> GetData()
        {
            using (var conn= DBUtils.GetStaticSqlConnection())
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = "select * from tb_version_upgrade_info WHERE uploadfullflag =1 order BY starttime DESC limit 3;";
                using (var r= cmd.ExecuteReader())
                {
                    List<Data.UpDataInfo> list = new List<Data.UpDataInfo>();
                    while (r.Read())
                    {
                        Data.UpDataInfo udInfo = new Data.UpDataInfo();
                        // WindowsLoginName becomes null on DBNull. Content, Version and VersionID
                        // are read without that check, so they must be non-NULL in the database or
                        // the read throws and no list is returned.
                        udInfo.WindowsLoginName = r["WindowsLoginName"] == DBNull.Value ? null : r.GetString("WindowsLoginName");
                        udInfo.Content = r.GetString("Content");
                        // Columns that may be NULL are assigned only when present, so a missing
                        // StartTime, EndTime, SysAdminID or other optional column leaves whatever
                        // value UpDataInfo starts with.
                        if (r["StartTime"] != DBNull.Value)
                            udInfo.StartTime = r.GetDateTime("StartTime");
                        if (r["FullFileName"] != DBNull.Value)
                            udInfo.FullFileName = r.GetString("FullFileName");
                        if (r["Remark"] != DBNull.Value)
                            udInfo.Remark = r.GetString("Remark");
                        if (r["SubVersion"] != DBNull.Value)
                        udInfo.SubVersion = r.GetString("SubVersion");
                       
                        if (r["SysAdminID"] != DBNull.Value)
                            udInfo.SysAdminID = r.GetInt32("SysAdminID");
                        udInfo.Version = r.GetString("Version");
                        udInfo.VersionID = r.GetInt32("VersionID");
                        if (r["WindowsMachineName"] != DBNull.Value)
                            udInfo.WindowsMachineName = r.GetString("WindowsMachineName");
                        
                        if (r["EndTime"] != DBNull.Value)
                            udInfo.EndTime = r.GetDateTime("EndTime");
                      
                        list.Add(udInfo);
                    }
                    return list;
                }
            }
        }

        /// <summary>
        /// Loads every row of tb_sys_config into a new DataTable. SysConfig calls it once, from its
        /// constructor.
        /// </summary>
        public static DataTable GetSysData()
        {
          return  DBUtils.GetDataTable("select * from tb_sys_config ;");
        }

        /// <summary>
        /// Inserts one row into tb_version_download_log from log. MachineIPAddress,
        /// WindowsMachineName and WindowsLoginName are computed by LogModel when they are read
        /// here, so they describe the machine running this code at save time.
        /// </summary>
        internal static void SaveLog(LogModel log)
        {
            // The connection is opened here, before the try, so a failure to connect reaches the
            // caller instead of the message box below.
            using (var conn = DBUtils.GetStaticSqlConnection())
            {
                try
                {
                    var cmd = conn.CreateCommand();

                    cmd.CommandText = @"INSERT INTO tb_version_download_log (VersionID,DownLoadStartTime,DownLoadEndTime, MachineIPAddress,WindowsMachineName,WindowsLoginName,
                    SavePathFileName,Remark,SuccessFlag)
                    values(@VersionID,@DownLoadStartTime,@DownLoadEndTime,@MachineIPAddress,@WindowsMachineName,@WindowsLoginName,
                    @SavePathFileName,@Remark,@SuccessFlag);";
                    cmd.Parameters.AddWithValue("@VersionID", log.VersionID);
                    cmd.Parameters.AddWithValue("@DownLoadStartTime", log.DownLoadStartTime);
                    cmd.Parameters.AddWithValue("@DownLoadEndTime", log.DownLoadEndTime);
                    cmd.Parameters.AddWithValue("@MachineIPAddress", log.MachineIPAddress);

                    cmd.Parameters.AddWithValue("@WindowsMachineName", log.WindowsMachineName);
                    cmd.Parameters.AddWithValue("@WindowsLoginName", log.WindowsLoginName);
                    cmd.Parameters.AddWithValue("@SavePathFileName", log.SavePathFileName);
                    cmd.Parameters.AddWithValue("@Remark", log.Remark);

                    cmd.Parameters.AddWithValue("@SuccessFlag", log.SuccessFlag);

                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    // A failure of the insert itself is shown in a WPF message box and swallowed,
                    // so the caller cannot tell that the row was not written.
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }
    }


    /// <summary>
    /// Holds system settings read from tb_sys_config, with a single lazily created instance shared
    /// by every caller.
    /// </summary>
    public class SysConfig
    {
        static SysConfig _instance;

        /// <summary>
        /// The instance is created on first read. That first access runs the database query, so it
        /// can throw if the database cannot be reached.
        /// </summary>
        public static SysConfig Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SysConfig();
                return _instance;
            }
        }

        private SysConfig()
        {
            Datas = DAL.GetSysData();
            FtpIPAddress = GetValue("FtpIPAddress");
            FtpUser = GetValue("FtpUser");
            FtpPassword = GetValue("FtpPassword");
            FtpIncUpgradeDir= GetValue("FtpIncUpgradeDir");
            FtpFullUpgradeDir=GetValue("FtpFullUpgradeDir");

            SyveRoKey = GetValue("SyveRoKey");
        }



        /// <summary>
        /// Matches configItem against ConfigItem ignoring case and returns the ConfigValue of the
        /// first matching row. A null or empty table gives an empty string, but a table with rows
        /// and no match gives null, so callers can get either value for a missing item.
        /// </summary>
        public string GetValue(string configItem)
        {
            if (Datas == null || Datas.Rows.Count == 0)
                return "";
            var values = from DataRow r in Datas.Rows
                     where string.Equals(r.Field<string>("ConfigItem"),configItem, StringComparison.OrdinalIgnoreCase)
                     select r.Field<string>("ConfigValue");

          return values.FirstOrDefault();
      
        }

        /// <summary>
        /// GetValue reads whatever table is assigned here at the time of the call. The properties
        /// below were copied once in the constructor and do not follow later changes to this table.
        /// </summary>
        public DataTable Datas { get; set; }
        public string FtpIPAddress { get; set; }
        public string FtpUser { get; set; }
        public string FtpPassword { get; set; }
        public string FtpIncUpgradeDir { get; set; }
        public string FtpFullUpgradeDir { get; set; }
        public string DisplayDiseaseMaxNum { get; set; }
        public string SyveRoKey { get; set; }
    }
}
