using System;
using System.Linq;
using System.Text;

namespace Verson
{
    public class Uitily
    {
        public const string Fpix = "0010121314151718192001101213141517181920";
        public const string Spix = "SyveRo";
        public const string File = "versioninfo";

        public static string Encrypt(string str)
        {
            string r, r2;
            string k0 = "";
            string[] k = new string[255];
            int str2, k9;
            System.Random rd = new System.Random();
            for (int n = 0; n < str.Length; n++)
            {
                str2 = rd.Next(0, 256);
                r = str2.ToString("X");
                if (r.Length == 1)
                {
                    r = "0" + r;
                }
                k[n] = str.Substring(n, 1);
                System.Text.ASCIIEncoding ss = new System.Text.ASCIIEncoding();
                k9 = ss.GetBytes(k[n])[0];
                r2 = (str2 ^ k9).ToString("X");
                if (r2.Length == 1)
                {
                    r2 = "0" + r2;
                }
                k0 = k0 + r + r2;
            }
            return k0;
        }
        public static string Decrypt(string str)
        {
            string r = "";
            if (str.Length % 4 == 0)
            {
                int n = str.Length / 4;
                string k1, k2;
                int k3, k4;
                for (int i = 0; i < n; i++)
                {
                    k1 = str.Substring(i * 4, 2);
                    k2 = str.Substring(i * 4 + 2, 2);
                    k3 = int.Parse(k1, System.Globalization.NumberStyles.AllowHexSpecifier);
                    k4 = int.Parse(k2, System.Globalization.NumberStyles.AllowHexSpecifier);
                    System.Text.ASCIIEncoding ss = new System.Text.ASCIIEncoding();
                    byte[] b = new byte[] { (byte)(k3 ^ k4) };
                    k1 = ss.GetString(b);
                    r = r + k1;
                }
            }
            return r;
        }

        public static byte[] GetFpix()
        {
            try
            {
                var aa = new byte[20];
                for (int i = 0; i < 20; i++)
                {
                    string str = Fpix.Substring(i * 2, 2);
                    aa[i] = Convert.ToByte(str, 16);
                }
                return aa;
            }
            catch (Exception)
            {
                return null;
            }
        }


        public static byte[] GetBytesString(string str)
        {
            try
            {
                var aa = new byte[str.Length];
                for (int i = 0; i < str.Length; i++)
                {
                    char c9 = str[i];
                    aa[i] = Convert.ToByte(c9);
                }
                return aa;
            }
            catch (Exception)
            {
                return null;
            }
        }

       
        public static byte[] GetAll(DateTime time,string ver,string sver)
        {
            var fpix = GetFpix();
            var spix = System.Text.Encoding.Default.GetBytes(Spix);
            var createtime = long.Parse(time.ToString("yyyyMMddHHmmss"));
            var t1 = BitConverter.GetBytes(createtime);
            var updatetime = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
            var t2 = BitConverter.GetBytes(updatetime);

            var v1 = Encrypt(ver).PadRight(40);
            var v2 = Encrypt(sver).PadRight(40);
            var v3= System.Text.Encoding.Default.GetBytes(v1);
            var v4 = System.Text.Encoding.Default.GetBytes(v2);

             var tmp1 = fpix.Concat(spix).Concat(t1).Concat(t2).Concat(v3).Concat(v4).Concat(fpix);

            return tmp1.ToArray();
        }

        public static  void CreateVerFile(DateTime? time,string ver, string sver,string filePath="")
        {
            DateTime createtime = time ?? DateTime.Now;
            var data = GetAll(createtime, ver, sver);
            var path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,  File);
            if (!string.IsNullOrWhiteSpace(filePath)) path = filePath;
            System.IO.File.WriteAllBytes(path, data);
        }

        public static VersionInfo Version { get; set; }

        public static VersionInfo GetVersion()
        {
            var path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, File);

            if (!System.IO.File.Exists(path))
                return null;

            try
            {
                var data = System.IO.File.ReadAllBytes(path);
                var fpix = "";
                for (int i = 0; i < 20; i++)
                {
                    var tmp = Convert.ToString(data[i], 16);
                    fpix += tmp.PadLeft(2, '0');
                }
                if (fpix != Fpix)
                    return null;

                var spix = System.Text.Encoding.Default.GetString(data, 20, 6);
                if (spix != Spix)
                    return null;

                VersionInfo version = new VersionInfo();
                version.VerDateTime = DateTime.ParseExact(BitConverter.ToInt64(data, 26).ToString(), "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                version.UpDateTime = DateTime.ParseExact(BitConverter.ToInt64(data, 34).ToString(), "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);

                var verx= System.Text.Encoding.Default.GetString(data, 42, 40);
                var subver= System.Text.Encoding.Default.GetString(data, 82, 40);
                version.Ver= Decrypt(verx.Trim());
                version.SubVer= Decrypt(subver.Trim());
                return version;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class VersionInfo
    {
        public DateTime VerDateTime { get; set; }
        public DateTime UpDateTime { get; set; }

        public string Ver { get; set; }

        public string SubVer { get; set; }
    }


}
