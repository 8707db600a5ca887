/*
 * Defines how a Report is written to and read from a stream, in blocking and Task-based forms,
 * plus a generic registry of processing steps applied to a handle.
 */
namespace AtdSerializer
{
    using System.IO;
    using System.Threading.Tasks;

    using global::AtdSerializer.Model;

    public interface IAtdSerializer
    {
        void Serialize(Report report, Stream stream);
        Report Deserialize(Stream stream);
        Task SerializeAsync(Report report, Stream stream);
        Task<Report> DeserializeAsync(Stream stream);
    }

    /// <summary>
    /// Returns nothing, so a step can only act through the handle it is given or through side
    /// effects.
    /// </summary>
    internal delegate void Process<T>(T handle);

    internal interface IProcessor<T>
    {
        void RegisterProcess(Process<T> process);

        T Run(T handle);
    }
}
