/*
 * Holds one upgrade package record for data binding. Each property keeps its value in a backing
 * field and raises a change notification through the base class only when an assignment actually
 * changes the value, so assigning the same value again stays silent. The fields inside the Entity
 * region describe the package itself, while FullFilePath sits outside that region and follows the
 * same notify-on-change pattern.
 */
using System;

namespace AccurateUpdata.Data
{
	/// <summary>
	/// 程序升级数据集
	/// </summary>
	public class UpDataInfo : ViewModelCore
	{
		#region Entity

		/// <summary>
		/// The backing fields are protected, so a derived class can write them directly; such
		/// writes skip RaisePropertyChanged, and bound views are not told of the change.
		/// </summary>
		protected int _VersionID;
		protected string _Version;
		protected string _SubVersion;
		protected DateTime? _StartTime;
		protected DateTime? _EndTime;
		protected int? _SysAdminID;
		protected string _WindowsMachineName;
		protected string _WindowsLoginName;
		/// <summary>
		/// Nullable, so null (not set) is a separate state from 0.
		/// </summary>
		protected sbyte? _UploadFullFlag;
		protected string _FullFileName;
		protected string _Content;
		protected string _Remark;

		/// <summary>
		/// 升级程序数据:顺序ID
		/// </summary>
		public int VersionID
		{
			set
			{
				// Only a real change notifies: assigning 5 when the field already holds 5 does
				// nothing.
				if (_VersionID != value)
				{
					_VersionID = value;
					// The property name is passed as a literal, so renaming the property means
					// editing this string as well.
					RaisePropertyChanged("VersionID");
				}
			}
			get { return _VersionID; }
		}

		/// <summary>
		/// 升级程序的内部版本号，支持升序。以大升级版本补丁支持
		/// </summary>
		public string Version
		{
			set
			{
				// String != compares text, not references, so assigning an equal string built
				// elsewhere raises no notification; null and the empty string count as different.
				if (_Version != value)
				{
					_Version = value;
					RaisePropertyChanged("Version");
				}
			}
			get { return _Version; }
		}

		/// <summary>
		/// 升级程序的展示版本
		/// </summary>
		public string SubVersion
		{
			set
			{
				if (_SubVersion != value)
				{
					_SubVersion = value;
					RaisePropertyChanged("SubVersion");
				}
			}
			get { return _SubVersion; }
		}

		/// <summary>
		/// 升级程序建立时间
		/// </summary>
		public DateTime? StartTime
		{
			set
			{
				// Nullable comparison: null against null is equal and stays silent, while null to
				// any date, or a date to null, notifies.
				if (_StartTime != value)
				{
					_StartTime = value;
					RaisePropertyChanged("StartTime");
				}
			}
			get { return _StartTime; }
		}

		/// <summary>
		/// 升级程序结束时间（也不是该版本发布时间）
		/// </summary>
		public DateTime? EndTime
		{
			set
			{
				if (_EndTime != value)
				{
					_EndTime = value;
					RaisePropertyChanged("EndTime");
				}
			}
			get { return _EndTime; }
		}

		/// <summary>
		/// 制作升级程序的管理员ID（扩展用）
		/// </summary>
		public int? SysAdminID
		{
			set
			{
				if (_SysAdminID != value)
				{
					_SysAdminID = value;
					RaisePropertyChanged("SysAdminID");
				}
			}
			get { return _SysAdminID; }
		}

		/// <summary>
		/// 制作升级程序的windows的机器名（扩展用）
		/// </summary>
		public string WindowsMachineName
		{
			set
			{
				if (_WindowsMachineName != value)
				{
					_WindowsMachineName = value;
					RaisePropertyChanged("WindowsMachineName");
				}
			}
			get { return _WindowsMachineName; }
		}

		/// <summary>
		/// 制作升级程序的windows的登录名（扩展用）
		/// </summary>
		public string WindowsLoginName
		{
			set
			{
				if (_WindowsLoginName != value)
				{
					_WindowsLoginName = value;
					RaisePropertyChanged("WindowsLoginName");
				}
			}
			get { return _WindowsLoginName; }
		}

		/// <summary>
		/// 是否上传了全量包
		/// </summary>
		public sbyte? UploadFullFlag
		{
			set
			{
				if (_UploadFullFlag != value)
				{
					_UploadFullFlag = value;
					RaisePropertyChanged("UploadFullFlag");
				}
			}
			get { return _UploadFullFlag; }
		}

		/// <summary>
		/// 上传的全量包文件名
		/// </summary>
		public string FullFileName
		{
			set
			{
				if (_FullFileName != value)
				{
					_FullFileName = value;
					RaisePropertyChanged("FullFileName");
				}
			}
			get { return _FullFileName; }
		}

		/// <summary>
		/// 升级程序本版主要内容
		/// </summary>
		public string Content
		{
			set
			{
				if (_Content != value)
				{
					_Content = value;
					RaisePropertyChanged("Content");
				}
			}
			get { return _Content; }
		}

		/// <summary>
		/// 备注（扩展用）
		/// </summary>
		public string Remark
		{
			set
			{
				if (_Remark != value)
				{
					_Remark = value;
					RaisePropertyChanged("Remark");
				}
			}
			get { return _Remark; }
		}
        #endregion Entity

        /// <summary>
        /// Unlike the entity fields this one is private, so subclasses can only change it through
        /// the property setter and its change check.
        /// </summary>
        private string _fullFilePath;
        /// <summary>
        /// 完整的下载包的路径
        /// </summary>
        public string FullFilePath
        {
            get
            {
                return _fullFilePath;
            }
            set
            {
                if (_fullFilePath != value)
                {
                    _fullFilePath = value;

                    RaisePropertyChanged("FullFilePath");
                }
            }
        }
    }
}
