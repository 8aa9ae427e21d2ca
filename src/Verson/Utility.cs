/*
 * Writes and reads a fixed-layout binary version file named versioninfo, by default in the
 * application's base directory. GetAll builds its 142 bytes: 20 bytes parsed from Fpix, the 6
 * bytes of Spix, two 8-byte timestamps, two 40-byte fields holding the encrypted version and
 * sub-version, and the Fpix bytes again. CreateVerFile writes that array. GetVersion reads it back
 * at the same offsets and checks both markers before trusting the rest. Encrypt and Decrypt are a
 * matched pair that hide each character with a random XOR key stored next to it.
 */
using System;
using System.Linq;
using System.Text;

namespace Verson
{
    public class Utility
    {
        public const string Fpix = "0010121314151718192001101213141517181920";
        public const string Spix = "SyveRo";
        public const string File = "versioninfo";

        /// <summary>
        /// Each character becomes four hex digits: a random key byte, then that key XOR the
        /// character's ASCII code. Example: 'A' is 0x41, and with key 0x1F the pair is 1F and 5E,
        /// giving "1F5E". The output is four times the input length and differs on every call for
        /// the same input.
        /// </summary>
        public static string Encrypt(string str)
        {
            string keyHex, cipherHex;
            string result = "";
            string[] chars = new string[255];
            int key, code;
            System.Random rd = new System.Random();
            for (int n = 0; n < str.Length; n++)
            {
                key = rd.Next(0, 256);
                // ToString("X") drops the leading zero, so single-digit values are padded to keep
                // every pair two characters wide.
                keyHex = key.ToString("X");
                if (keyHex.Length == 1)
                {
                    keyHex = "0" + keyHex;
                }
                chars[n] = str.Substring(n, 1);
                System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
                code = ascii.GetBytes(chars[n])[0];
                cipherHex = (key ^ code).ToString("X");
                if (cipherHex.Length == 1)
                {
                    cipherHex = "0" + cipherHex;
                }
                result = result + keyHex + cipherHex;
            }
            return result;
        }
        public static string Decrypt(string str)
        {
            string result = "";
            // Input whose length is not a multiple of 4 gives an empty string. Otherwise each
            // four-digit group gives one character, for example "1F5E" gives 0x1F ^ 0x5E = 0x41,
            // which is 'A'.
            if (str.Length % 4 == 0)
            {
                int n = str.Length / 4;
                string keyHex, cipherHex;
                int key, cipher;
                for (int i = 0; i < n; i++)
                {
                    keyHex = str.Substring(i * 4, 2);
                    cipherHex = str.Substring(i * 4 + 2, 2);
                    key = int.Parse(keyHex, System.Globalization.NumberStyles.AllowHexSpecifier);
                    cipher = int.Parse(cipherHex, System.Globalization.NumberStyles.AllowHexSpecifier);
                    System.Text.ASCIIEncoding ascii = new System.Text.ASCIIEncoding();
                    byte[] b = new byte[] { (byte)(key ^ cipher) };
                    result = result + ascii.GetString(b);
                }
            }
            return result;
        }

        /// <summary>
        /// Parses Fpix two hex digits at a time into 20 bytes, returning null if parsing fails.
        /// </summary>
        public static byte[] GetFpix()
        {
            try
            {
                var bytes = new byte[20];
                for (int i = 0; i < 20; i++)
                {
                    string str = Fpix.Substring(i * 2, 2);
                    bytes[i] = Convert.ToByte(str, 16);
                }
                return bytes;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Turns each char into one byte by its code. Convert.ToByte throws for codes above 255,
        /// and that case returns null.
        /// </summary>
        public static byte[] GetBytesString(string str)
        {
            try
            {
                var bytes = new byte[str.Length];
                for (int i = 0; i < str.Length; i++)
                {
                    bytes[i] = Convert.ToByte(str[i]);
                }
                return bytes;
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
            // A time is stored as the 14-digit number formed by its yyyyMMddHHmmss text, written
            // by BitConverter in the machine's byte order. GetVersion turns the number back into
            // text and parses it with the same pattern.
            var createtime = long.Parse(time.ToString("yyyyMMddHHmmss"));
            var t1 = BitConverter.GetBytes(createtime);
            // The second timestamp is always the moment GetAll runs, not a value passed in by the
            // caller.
            var updatetime = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmss"));
            var t2 = BitConverter.GetBytes(updatetime);

            // PadRight(40) keeps the field at 40 characters only while the input has at most 10
            // characters, since Encrypt produces four per input character. GetVersion reads
            // exactly 40 bytes at offsets 42 and 82.
            var v1 = Encrypt(ver).PadRight(40);
            var v2 = Encrypt(sver).PadRight(40);
            var v3= System.Text.Encoding.Default.GetBytes(v1);
            var v4 = System.Text.Encoding.Default.GetBytes(v2);

            return fpix.Concat(spix).Concat(t1).Concat(t2).Concat(v3).Concat(v4).Concat(fpix).ToArray();
        }

        /// <summary>
        /// time defaults to now. An empty or blank filePath writes versioninfo in the base
        /// directory, and an existing file is overwritten.
        /// </summary>
        public static  void CreateVerFile(DateTime? time,string ver, string sver,string filePath="")
        {
            DateTime createtime = time ?? DateTime.Now;
            var data = GetAll(createtime, ver, sver);
            var path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,  File);
            if (!string.IsNullOrWhiteSpace(filePath)) path = filePath;
            System.IO.File.WriteAllBytes(path, data);
        }

        public static VersionInfo Version { get; set; }

        /// <summary>
        /// Always reads from the base directory, even when CreateVerFile was given another path.
        /// Returns null when the file is missing, when either marker differs, or when any read or
        /// parse fails, such as for a file shorter than 122 bytes.
        /// </summary>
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
                    // Rebuilds the first 20 bytes as two-digit lowercase hex so they can be
                    // compared with Fpix as text.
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

                var ver= System.Text.Encoding.Default.GetString(data, 42, 40);
                var subver= System.Text.Encoding.Default.GetString(data, 82, 40);
                // Trim removes the spaces added by PadRight before Decrypt splits the text into
                // four-digit groups.
                version.Ver= Decrypt(ver.Trim());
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
