/*
 * Holds one download log entry for DAL.SaveLog. The caller sets the version, times, save path,
 * remark and success flag, while the IP address, machine name and login name are read from the
 * running machine each time those properties are read.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace AccurateUpdate
{
    public class LogModel
    {


        public sbyte SuccessFlag { get; set; }

        public Int32 VersionID { get; set; }

        public DateTime DownLoadStartTime { get; set; }

        public DateTime DownLoadEndTime { get; set; }

        /// <summary>
        /// Resolves this host's addresses on every read and returns the first IPv4 address in the
        /// order DNS gives them, or an empty string if there is none.
        /// </summary>
        public String MachineIPAddress
        {
            get
            {
                string hostName = Dns.GetHostName();   //获取本机名
                IPAddress[] addresslist = Dns.GetHostAddresses(hostName);//会返回所有地址，包括IPv4和IPv6
                foreach (IPAddress ip in addresslist)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                        return ip.ToString();
                }

                return "";
            }
        }

        public String WindowsMachineName
        {
            get
            {
                return System.Environment.MachineName;
            }
        }



        public String WindowsLoginName
        {
            get
            {
                return System.Environment.UserName;
            }
        }


        public String SavePathFileName { get; set; }
        public String Remark { get; set; }
    }
}
