namespace LANLADOR.AppShell.Services.Interfaces
{
    /// <summary>
    /// Cross platform tool for common file access.
    /// 
    /// NOTE: This service is not able to store all files for every platform. Certain file formats are not able to
    ///       be accessed cross platform without also interacting with the platform specific system services and
    ///       features. For example, Images are OS specific and cannot be accessed via this serivce.
    /// </summary>
    public interface IFileService
    {
        string DownloadPath { get; }

        string Read(string path);
        /// <summary>
        /// Content comes before path here, the reverse of Read; WriteBytes and Append keep the same
        /// order.
        /// </summary>
        void Write(string content, string path);

        byte[] ReadBytes(string path);
        void WriteBytes(byte[] bytes, string path);

        /// <summary>
        /// Takes a file name rather than a path and returns a string for the written location.
        /// </summary>
        string WriteToSharedLocation(byte[] bytes, string filename);

        void Append(string content, string path);
    }
}
