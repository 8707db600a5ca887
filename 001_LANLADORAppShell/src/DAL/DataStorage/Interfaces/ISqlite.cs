/*
 * Platform hook for the SQLite database file: its path and file name, its contents as a string,
 * and copying it to a destination path.
 */
namespace LANLADOR.AppShell.DAL.DataStorage.Interfaces
{
    public interface ISqlite
    {
        string GetDatabasePath();
        string CopyDbContents();
        void CopyDatabaseFile(string destFilePath);
        string GetDbFileName();
    }
}
