/*
 * Pairs per-type byte converters with a service that registers, removes and looks them up by type
 * parameter, and converts values to and from byte arrays.
 */
using LANLADOR.Foundation.Converter;

namespace LANLADOR.Foundation.Converter
{
    public interface IConverter<T>
    {
        byte[] ToBytes(T obj);
        T FromBytes(byte[] data);
    }

    public interface IConverterService
    {
        void RegisterType<T>(IConverter<T> converter);

        void UnregisterType<T>();

        IConverter<T> GetConverter<T>();

        byte[] ToBytes<T>(T obj);

        T FromBytes<T>(byte[] data);
    }
}
