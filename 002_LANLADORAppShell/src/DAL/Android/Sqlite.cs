/*
 * Finds the app's SQLite database file under the Personal special folder and copies it out to
 * other locations. GetDatabasePath gives the source path for both copy methods. The file name
 * comes from ApplicationConstants.DatabaseFileName.
 */
using System;
using System.IO;
using LANLADOR.AppShell.AppCore;
using LANLADOR.AppShell.DAL.DataStorage.Interfaces;
using Android.OS;

namespace LANLADOR.AppShell.DAL.Android
{
    public class Sqlite : ISqlite
    {
        #region ISqlite implementation
        public string GetDatabasePath()
        {
            string sqliteFilename = ApplicationConstants.DatabaseFileName;
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); // Documents folder
            string dbPath = Path.Combine(documentsPath, sqliteFilename);
            return dbPath;
        }


        public string CopyDbContents()
        {
            String sqliteFilename = ApplicationConstants.DatabaseFileName;
            String folderName = "LANLADOR_ErrorLogs";

            // Builds the path to the Download folder under the external storage root by plain
            // string concatenation.
            string folderPath = global::Android.OS.Environment.ExternalStorageDirectory + "/Download";

            string logFolderPath = Path.Combine(folderPath, folderName); //Copy To Folder
            string destFilePath = System.IO.Path.Combine(logFolderPath, sqliteFilename);

            // File.Copy without an overwrite flag throws if the destination exists, so any earlier
            // copy is deleted first.
            if (System.IO.File.Exists(destFilePath))
            {
                System.IO.File.Delete(destFilePath);
            }

            // The LANLADOR_ErrorLogs folder is not created here, so the copy throws if that folder
            // is missing.
            System.IO.File.Copy(this.GetDatabasePath(), destFilePath);

            return destFilePath;
        }

        public void CopyDatabaseFile(string destFilePath)
        {
            String sqliteFilename = ApplicationConstants.DatabaseFileName;
            String folderName = "LANLADOR_ErrorLogs";

            string folderPath = global::Android.OS.Environment.ExternalStorageDirectory + "/Download";

            string logFolderPath = Path.Combine(folderPath, folderName); //Copy To Folder
            string destFilePath2 = System.IO.Path.Combine(logFolderPath, sqliteFilename);

            // Copies to the path the caller passes, replacing any file already there. That path's
            // directory must already exist.
            if (File.Exists(destFilePath))
            {
                File.Delete(destFilePath);
            }

            File.Copy(this.GetDatabasePath(), destFilePath);
        }


        public string GetDbFileName()
        {
            return ApplicationConstants.DatabaseFileName;
        }
        #endregion
      }
}
