namespace LANLADOR.Foundation.Protocols
{
    /// <summary>
    /// A bulk client whose requests and replies share one type T.
    /// </summary>
    public interface IBulkPipeProtocolClient<T> : IPipeProtocolClient<T, T>
    {
        int MaxPacketSize { get; set; }

        int WindowSize { get; set; }
    }

    /// <summary>
    /// The bulk client for a request and reply of the same type.
    /// </summary>
    public class BulkPipeProtocolClient<T> : BulkPipeProtocolClient<T, T>, IBulkPipeProtocolClient<T>
    {
        public BulkPipeProtocolClient(Converter.IConverterService converter)
            : base(converter)
        {
        }
    }
}
