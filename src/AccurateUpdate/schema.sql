-- Tables that DAL reads and writes; run in each database (eldelix, eldelix_dev).
CREATE TABLE IF NOT EXISTS tb_version_upgrade_info (
  VersionID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  Version VARCHAR(50) NOT NULL,
  SubVersion VARCHAR(50) NULL,
  StartTime DATETIME NULL,
  EndTime DATETIME NULL,
  SysAdminID INT NULL,
  WindowsMachineName VARCHAR(100) NULL,
  WindowsLoginName VARCHAR(100) NULL,
  UploadFullFlag TINYINT NULL,
  FullFileName VARCHAR(255) NULL,
  Content TEXT NOT NULL,
  Remark VARCHAR(255) NULL
);

CREATE TABLE IF NOT EXISTS tb_sys_config (
  ConfigItem VARCHAR(100) NOT NULL PRIMARY KEY,
  ConfigValue VARCHAR(255) NULL
);

CREATE TABLE IF NOT EXISTS tb_version_download_log (
  VersionID INT NOT NULL,
  DownLoadStartTime DATETIME NULL,
  DownLoadEndTime DATETIME NULL,
  MachineIPAddress VARCHAR(50) NULL,
  WindowsMachineName VARCHAR(100) NULL,
  WindowsLoginName VARCHAR(100) NULL,
  SavePathFileName VARCHAR(500) NULL,
  Remark VARCHAR(1000) NULL,
  SuccessFlag TINYINT NOT NULL
);
