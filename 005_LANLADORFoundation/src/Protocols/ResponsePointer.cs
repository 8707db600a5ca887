/*
 * Mutable holder that wraps a single response value of type T.
 */
namespace LANLADOR.Foundation.Protocols
{
    public class ResponsePointer<T> {
        public T Response { get; set; }
    }
}
