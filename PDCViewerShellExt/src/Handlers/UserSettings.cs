/*
 * Holds user settings as public fields. On construction, it works out the settings folder and file
 * paths under the roaming application-data folder.
 */
using System;
using System.IO;

namespace PDCViewerShellExt.Handlers
{
    public class UserSettings
    {
        public string ProfileName;
        public int Version;
        public string InstallPath;
        public string ServerAddress;
        public string LogPath;
        public string ContactEmail;
        public string Region;
        public string LicenseKey;
        public string Locale;
        public string Theme;
        public string DataFolder;
        public string DataFilePath;
        public string TempFolder;
        public string BackupPath;
        public int RetryCount;
        public string LastError;
        public DateTime LastOpened;
        public DateTime LastSaved;
        public int Timeout;

        public UserSettings(bool createFolder = true)
        {
            // The folder name is appended by plain concatenation, so it must carry its own leading
            // separator; DataFilePath is built the same way.
            DataFolder = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DecryptStrings.SettingsFolderName);
            // Passing false only computes the paths and leaves the disk untouched; CreateDirectory
            // is skipped when the folder already exists.
            if (createFolder)
            {
                if (!Directory.Exists(DataFolder))
                {
                    Directory.CreateDirectory(DataFolder);
                }
            }
            DataFilePath = string.Concat(DataFolder, DecryptStrings.SettingsFileName);
        }
    }
}
