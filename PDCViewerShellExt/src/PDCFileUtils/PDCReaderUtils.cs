using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using PDCViewerShellExt.Handlers;

namespace PDCViewerShellExt.PDCFileUtils
{
    /// <summary>
    /// Reads the details of .llv, .llw and .pdc files for the shell extension's handlers.
    /// </summary>
    public static class PDCReaderUtils
    {
        /// <summary>
        /// Reads the licence records of an .llv file, and its splash image when one follows the keystore.
        /// </summary>
        public static List<string> ReadLLVFile(string path, ref Bitmap splashImage)
        {
            bool bLogin = false;
            return ReadKeystore(path, ref splashImage, ref bLogin);
        }

        /// <summary>
        /// Reads the licence records of an .llw file; bLogin tells whether a record names a server to log in to.
        /// </summary>
        public static List<string> ReadLLVFile(string path, ref bool bLogin)
        {
            Bitmap splashImage = null;
            return ReadKeystore(path, ref splashImage, ref bLogin);
        }

        private static List<string> ReadKeystore(string path, ref Bitmap splashImage, ref bool bLogin)
        {
            List<string> lines = new List<string>();
            using (FileStream file = File.OpenRead(path))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new LicenseSerializationBinder();
                KeystoreLLVs keystore = (KeystoreLLVs)formatter.Deserialize(file);

                foreach (KeystoreLLVs.LLVLicense record in keystore.records)
                {
                    lines.AddRange(record.DescribeFields().Split(new[] { DecryptStrings.StringType105 }, StringSplitOptions.None));
                }
                bLogin = keystore.records.Any(record => !string.IsNullOrEmpty(record.ServerURL));

                if (file.Position < file.Length)
                {
                    MemoryStream splash = new MemoryStream();
                    file.CopyTo(splash);
                    splashImage = new Bitmap(splash);
                }
            }
            return lines;
        }

        /// <summary>
        /// Reads the details of an old .pdc file: the text lines before the first empty line.
        /// </summary>
        public static List<string> ReadPDC_OLD(string path, string[] pathList)
        {
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
            {
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    lines.Add(line);
                }
            }
            return lines;
        }

        /// <summary>
        /// Gets the serial number of the volume that holds the path, as eight hex digits.
        /// </summary>
        public static string GetHexMachineID(string path)
        {
            UInt32 serialNumber = 0, maximumComponentLength = 0, fileSystemFlags = 0;
            NativeMethods.GetVolumeInformation(Path.GetPathRoot(path), null, 0, ref serialNumber, ref maximumComponentLength, ref fileSystemFlags, null, 0);
            return serialNumber.ToString("X8");
        }
    }
}
