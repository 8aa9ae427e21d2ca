/*
 * Provides three static helpers. Decrypt turns Base64 DES text, such as the stored connection
 * strings, back into plain text. CreateFtp opens an FTP client using the address and credentials
 * from SysConfig. UnZipFile extracts a zip archive into a folder on a background task, reports
 * progress from 0 to 100, and then deletes the archive. The first call to CreateFtp can trigger
 * SysConfig's database load, which goes through DBUtils and so through Decrypt.
 */
using FluentFTP;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace AccurateUpdata
{
    public class DESCrypto
    {
        /// <summary>
        /// Decodes the Base64 input, then decrypts it with DES in its default mode, using the UTF-8
        /// bytes of key and the fixed IV below. Any failure, such as input that is not Base64, a
        /// key that is not 8 bytes, or bad padding, returns the input unchanged.
        /// </summary>
        public static string Decrypt(string decryptString)
        {
            string result;
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(key);
                byte[] rgbIV = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xab, 0xcd, 0xef };
                byte[] inputBuffer = Convert.FromBase64String(decryptString);

                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();

                MemoryStream stream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(stream, provider.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);

                cryptoStream.Write(inputBuffer, 0, inputBuffer.Length);
                // FlushFinalBlock processes the last block and removes the padding. Without it,
                // the end of the text would be missing from stream.
                cryptoStream.FlushFinalBlock();
                result = Encoding.UTF8.GetString(stream.ToArray());
            }
            catch
            {
                result = decryptString;
            }
            return result;
        }


        /// <summary>
        /// Connects before returning, so a wrong address or wrong credentials throw here. The
        /// caller owns the connected client.
        /// </summary>
        public static FtpClient CreateFtp()
        {
            var uri = new Uri("ftp://" + SysConfig.Instance.FtpIPAddress);
            FtpClient ftp = new FtpClient(uri);
            ftp.Credentials = new System.Net.NetworkCredential(SysConfig.Instance.FtpUser, SysConfig.Instance.FtpPassword);
            ftp.Connect();
            return ftp;
        }


        /// <param name="action">0-100</param>
        public static async Task UnZipFile(string srcZipFile, string destDir, Action<double> action=null)
        {
            if (!Directory.Exists(destDir)) Directory.CreateDirectory(destDir);
            // Extraction runs on a thread-pool thread, so action is called away from the caller's
            // thread, and a UI callback has to marshal back itself.
            await Task.Run(()=>
             {
               
                 var f = File.OpenRead(srcZipFile.Trim());
                 using (ZipInputStream s = new ZipInputStream(f))
                 {
                     ZipEntry entry;
                    
                     // The archive length times 1.5 is only an estimate of the unpacked size, used
                     // for progress. Example: a 10 MB archive gives a total of 15 MB. After 6 MB
                     // written, progress is 40; from 15 MB on it stays at 96 until the final 100.
                     var total =f.Length* 1.5;
                     double finishSize = 0;
                     // root ends in exactly one separator, so a sibling folder such as dest2
                     // cannot pass the prefix check meant for dest.
                     var root = Path.GetFullPath(destDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                     while ((entry = s.GetNextEntry()) != null)
                     {
                         // An entry whose resolved path falls outside destDir stops the whole
                         // extraction with an IOException. Files already written stay on disk.
                         if (!Path.GetFullPath(Path.Combine(destDir, entry.Name)).StartsWith(root, StringComparison.Ordinal))
                             throw new IOException("Zip entry outside the target folder: " + entry.Name);
                         if (entry.IsDirectory)
                         {

                             string directoryName = Path.Combine(destDir, entry.Name);
                             if (!Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);
                         }
                         else if (entry.IsFile)
                         {
                             var path = Path.Combine(destDir, entry.Name);
                             var dir = Path.GetDirectoryName(path);
                             if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);


                             // unzipping into this program's own folder: skip its own files
                             destDir = destDir.TrimEnd(new[] { '\\' });
                             var currentDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(new[] { '\\' });
                             if (string.Equals(destDir, currentDir, StringComparison.OrdinalIgnoreCase))
                             {
                                 // this program and its config
                                 if (string.Equals(entry.Name, AppDomain.CurrentDomain.FriendlyName, StringComparison.OrdinalIgnoreCase))
                                 {
                                     // continue moves on to the next entry without reading this
                                     // entry's data. GetNextEntry then skips over the unread
                                     // bytes.
                                     continue;
                                 }
                                 if (string.Equals(entry.Name, AppDomain.CurrentDomain.FriendlyName + ".config", StringComparison.OrdinalIgnoreCase))
                                 {
                                     continue;
                                 }

                                 // assemblies this program has loaded
                                 if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.Location.Equals(path, StringComparison.OrdinalIgnoreCase)))
                                 {
                                     continue;
                                 }

                             }
                             using (var writer = File.Create(path))
                             {
                                 // size first holds the buffer length, then the count returned by
                                 // each Read. A count of 0 means this entry's data is finished.
                                 int size = 2048;
                                 byte[] data = new byte[size];
                                 while (true)
                                 {
                                     size = s.Read(data, 0, data.Length);
                                     if (size > 0)
                                     {
                                         writer.Write(data, 0, size);
                                     }
                                     else
                                     {
                                         break;
                                     }
                                     finishSize += size;
                                     var percent = finishSize / total;
                                     if (percent >= 1)
                                         percent = 0.96;
                                     action?.Invoke(percent*100);
                                 }
                                 
                             }

                         }
                     }
                 }
                 // Reports 100 once after all entries, even for an archive that has no file
                 // entries.
                 action?.Invoke(100);
                 try {
                     // The source archive is removed after extraction. A failed delete is ignored
                     // and leaves the archive in place.
                     File.Delete(srcZipFile);
                 }
                 catch { }
             });
        }

        /// <summary>
        /// Key text for Decrypt. DES needs its UTF-8 form to be exactly 8 bytes.
        /// </summary>
        private static string key = "YOUR_KEY";
    }
}
