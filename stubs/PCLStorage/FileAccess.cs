// Stands in for PCLStorage's FileAccess: how IFile.OpenAsync opens a file.
namespace PCLStorage
{
    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }
}
